/*
 * Keeps one communication adaptor per port, a left one and a right one, opens each for a selected
 * product and closes it again. Connect creates the adaptor through the supplied product manager
 * and detects the device. It then checks the device's library ID against the product entity and,
 * if the device reports a parameter lock, unlocks it with the product's four keys. Any failure in
 * Connect closes that port's adaptor and rethrows through ThrowErrMessage, which uses the product
 * manager stored by Connect to look up detailed error text. Callers later get the open adaptor
 * back by port number from GetCommunicationAdaptor.
 */
using System;

namespace GalnoZo.Com
{
    public class ConnectionManager
    {
        /// <summary>
        /// Backing field for Instance, created on first read. The constructor is public, so
        /// instances made with new are separate from this shared one.
        /// </summary>
        private static ConnectionManager instance = null;
        /// <summary>
        /// Replaced on each Connect; ThrowErrMessage reads it to turn an error name into detailed
        /// text.
        /// </summary>
        private SDLib.IProductManager _productmanager;
        public SDLib.ICommunicationAdaptor _LCommAdaptor;
        public SDLib.ICommunicationAdaptor _RCommAdaptor;
        public ConnectionManager()
        {
        }

        public static ConnectionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConnectionManager();
                }
                return instance;
            }
        }
        /// <summary>
        /// Port 0 selects the left adaptor and any other number selects the right one, the same
        /// mapping Connect uses when it closes a port after an error. Returns null if that port was
        /// never connected or has since been closed.
        /// </summary>
        public SDLib.ICommunicationAdaptor GetCommunicationAdaptor(int port)
        {
            if (port != 0)
                return this._RCommAdaptor;
            else
                return this._LCommAdaptor;
        }
        /// <summary>
        /// Port 0 closes the left adaptor and any other number the right one. The inner finally
        /// clears the field first, and any exception from CloseDevice is then swallowed by the
        /// outer catch.
        /// </summary>
        public void Close(int port)
        {
            try
            {
                if (port == 0)
                {
                    // The field is cleared even when no adaptor was open or its close fails.
                    try { if (this._LCommAdaptor != null) this._LCommAdaptor.CloseDevice(); } finally { this._LCommAdaptor = null; }
                }
                else
                {
                    try { if (this._RCommAdaptor != null) this._RCommAdaptor.CloseDevice(); } finally { this._RCommAdaptor = null; }
                }
            }
            catch { }
        }
        /// <summary>
        /// Opens the given port afresh: an adaptor already held for that port is closed and
        /// replaced. Every failure ends in ThrowErrMessage, which always throws, so a call that
        /// returns gives true and never false.
        /// </summary>
        public bool Connect(Entity.ProductEntity objProductEntity, SDLib.IProductManager productManager, SDLib.CommunicationPort port, string programmer)
        {
            try
            {
                _productmanager = productManager;
                SDLib.IDeviceInfo deviceInfo = null;
                if (port == SDLib.CommunicationPort.kLeft)
                {
                    if (this._LCommAdaptor != null)
                    {
                        this._LCommAdaptor.CloseDevice();
                        this._LCommAdaptor = null;
                    }
                    this._LCommAdaptor = _productmanager.CreateCommunicationInterface(programmer, port, "");
                    this._LCommAdaptor.VerifyNvmWrites = true;
                    deviceInfo = this._LCommAdaptor.DetectDevice();
                }
                else
                {
                    if (this._RCommAdaptor != null)
                    {
                        this._RCommAdaptor.CloseDevice();
                        this._RCommAdaptor = null;
                    }
                    this._RCommAdaptor = _productmanager.CreateCommunicationInterface(programmer, port, "");
                    this._RCommAdaptor.VerifyNvmWrites = true;
                    deviceInfo = this._RCommAdaptor.DetectDevice();
                }
                // ThrowErrMessage throws, so the library check below never runs on a null device
                // info.
                if (deviceInfo == null)
                {
                    ThrowErrMessage("Fail to detect the device.");
                }
                // Compared as text: the entity holds the library ID as a string, and the device's
                // ID is converted with ToString.
                if (objProductEntity.LibraryID != deviceInfo.LibraryId.ToString())
                {
                    ThrowErrMessage("The device does not match the selected product. Please check and select the correct product for the device.");
                }
                UnlockParameter(port == SDLib.CommunicationPort.kLeft ? this._LCommAdaptor : this._RCommAdaptor, objProductEntity);
            }
            catch (Exception ex)
            {
                // Releases the adaptor opened above so that a failed connect leaves that port
                // empty. The message, which may already be detailed text, is looked up again and
                // logged a second time before it is rethrown.
                Close(port == SDLib.CommunicationPort.kLeft ? 0 : 1);
                ThrowErrMessage(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Does nothing when the device reports no parameter lock. Otherwise it sends the entity's
        /// four keys, converted with Tool.ToInt, then detects the device again and throws if the
        /// lock is still set.
        /// </summary>
        public void UnlockParameter(SDLib.ICommunicationAdaptor commAdaptor, Entity.ProductEntity objProductEntity)
        {
            if (commAdaptor.DetectDevice().ParameterLockState)
            {
                commAdaptor.UnlockParameterAccess(Tool.ToInt(objProductEntity.KeyDevInt0), Tool.ToInt(objProductEntity.KeyDevInt1), Tool.ToInt(objProductEntity.KeyDevInt2), Tool.ToInt(objProductEntity.KeyDevInt3));
                if (commAdaptor.DetectDevice().ParameterLockState)
                {
                    ThrowErrMessage("Fail to unlock the device. Please check and select the correct product for the device.");
                }
            }
        }

        /// <summary>
        /// If the product manager returns empty text or "Unknown Success Result", the name has no
        /// detailed match and the name itself is used. The chosen text is logged and then always
        /// thrown as a plain Exception.
        /// </summary>
        private void ThrowErrMessage(string errMessage)
        {
            string strError = _productmanager.GetDetailedErrorStringFromName(errMessage);
            if (string.IsNullOrEmpty(strError) || strError == "Unknown Success Result")
            {
                strError = errMessage;
            }
            Loger.instance.Value.Error(strError);
            throw new Exception(strError);
        }
    }
}
