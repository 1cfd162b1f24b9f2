/*
 * Exposes a C-style API over opaque pointers, backed by structs allocated in unmanaged memory that
 * reach managed objects through GCHandle IntPtrs. A process-wide Manager is created lazily by
 * BleNoahLinkManager_GetSharedInstance after an assembly resolver for the driver path is
 * installed. It scans for devices and, through Connect, turns a scanned device address into a
 * NoahLinkAdaptor. The adaptor entry points read and write GATT characteristics, receive command
 * data, and report identity, name, RSSI, manufacturing data, state and error text. Callers must
 * obtain the manager before creating adaptors, and must release both with the matching Delete
 * functions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.GATT;
using Nibelung.Domain;

namespace NoahLink
{
    public static partial class BleNoahLinkCi
    {
        /// <summary>
        /// Holds the one shared Manager; null means it has not been created yet, creation failed,
        /// or it was deleted.
        /// </summary>
        private static unsafe void* sharedManager;

        #region API
        /// <summary>
        /// Returns the cached manager or builds one by installing the resolver, allocating and
        /// initializing a Manager, then checking IsValid; an invalid manager is destroyed and null
        /// is returned, and any exception is logged to the console and also leaves null.
        /// </summary>
        public static unsafe void* BleNoahLinkManager_GetSharedInstance(sbyte* nlwpath)
        {
            if (sharedManager == null)
            {
                ResolveEventHandler aHandler = null;
                // The resolver must be in place before any Manager member runs, so that the driver
                // assemblies under nlwpath can be found; the handle it produces is passed on to
                // Initialize.
                AssemblyLoadResolve(ref aHandler, new string(nlwpath));
                try
                {
                    // The struct lives in the unmanaged heap because callers hold it only as a
                    // void*, and the managed objects it uses are reached through stored GCHandles.
                    var mgr = (Manager*)Marshal.AllocHGlobal(sizeof(Manager)).ToPointer();
                    bool constructed = false;
                    try
                    {
                        mgr->Initialize(aHandler, new string(nlwpath));
                        constructed = true;
                    }
                    finally
                    {
                        // Frees the block only when Initialize threw, so a half-built manager is
                        // not leaked; once construction succeeds, the pointer owns the memory
                        // until DeleteSharedInstance.
                        if (!constructed)
                        {
                            Marshal.FreeHGlobal(new IntPtr(mgr));
                        }
                    }

                    sharedManager = mgr;
                    // A manager with no connected device object is torn down at once, so a
                    // non-null return always passed IsValid at creation time.
                    if (!mgr->IsValid())
                    {
                        BleNoahLinkManager_DeleteSharedInstance(sharedManager);
                        sharedManager = null;
                    }
                }
                catch (MissingMethodException ex)
                {
                    // A MissingMethodException is reported separately with a driver-update hint,
                    // because it arises when the loaded driver assembly lacks a member this code
                    // calls.
                    Console.WriteLine("Update Noahlink drivers to version 1.3.0");
                    Console.WriteLine("{0}", ex.ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Noahlink error: {0}", ex.ToString());
                }
            }

            return sharedManager;
        }

        /// <summary>
        /// Destroys and frees the given manager, then clears the cached pointer even when a
        /// different pointer was passed; a null pointer does nothing.
        /// </summary>
        public static unsafe void BleNoahLinkManager_DeleteSharedInstance(void* manager)
        {
            if (manager != null)
            {
                var mgr = (Manager*)manager;
                mgr->Destroy();
                Marshal.FreeHGlobal(new IntPtr(manager));
                sharedManager = null;
            }
        }

        public static unsafe void BleNoahLinkManager_StartScan(void* manager)
        {
            ((Manager*)manager)->StartScan();
        }

        public static unsafe void BleNoahLinkManager_StopScan(void* manager)
        {
            ((Manager*)manager)->StopScan();
        }

        /// <summary>
        /// The error is always set to None here, so a null return (no manager, or no scanned device
        /// with that address) must be detected from the pointer itself.
        /// </summary>
        public static unsafe void* BleNoahLinkCommunicationAdaptor_Create(sbyte* uuid, sbyte* nlwpath, BleError* error)
        {
            *error = BleError.None;
            var mgr = BleNoahLinkManager_GetSharedInstance(nlwpath);
            if (mgr == null)
            {
                return null;
            }
            return ((Manager*)mgr)->Connect(uuid);
        }

        public static unsafe sbyte* BleNoahLinkCommunicationAdaptor_Identity(void* adaptor)
        {
            sbyte* identity;
            // A corrupted adaptor reports no identity; otherwise the pointer belongs to the
            // adaptor and is not copied.
            if (((NoahLinkAdaptor*)adaptor)->State == BleCommunicationAdaptorState.Corrupted)
            {
                identity = null;
            }
            else
            {
                identity = ((NoahLinkAdaptor*)adaptor)->Identity;
            }
            return identity;
        }

        public static unsafe int BleNoahLinkCommunicationAdaptor_Rssi(void* adaptor)
        {
            int rssi;
            // Returns 0 for a corrupted adaptor, so a real RSSI can't be told apart from that case
            // by value alone.
            if (((NoahLinkAdaptor*)adaptor)->State == BleCommunicationAdaptorState.Corrupted)
            {
                rssi = 0;
            }
            else
            {
                rssi = ((NoahLinkAdaptor*)adaptor)->Device.RSSI;
            }
            return rssi;
        }

        public static unsafe sbyte* BleNoahLinkCommunicationAdaptor_Name(void* adaptor)
        {
            sbyte* name;
            if (((NoahLinkAdaptor*)adaptor)->State == BleCommunicationAdaptorState.Corrupted)
            {
                name = null;
            }
            else
            {
                name = ((NoahLinkAdaptor*)adaptor)->Name;
            }
            return name;
        }

        /// <summary>
        /// Copies min(max_n, stored length) bytes and returns that count; with 25 stored bytes,
        /// max_n 40 copies 25, while max_n 10 copies 10 and returns 10.
        /// </summary>
        public static unsafe uint BleNoahLinkCommunicationAdaptor_ManufacturingData(void* adaptor, byte* data, uint max_n)
        {
            uint rc;
            if (((NoahLinkAdaptor*)adaptor)->State == BleCommunicationAdaptorState.Corrupted)
            {
                rc = 0U;
            }
            else
            {
                uint n = (uint)((NoahLinkAdaptor*)adaptor)->ManufacturingDataLength;
                max_n = Math.Min(max_n, n);
                for (uint i = 0; i < max_n; i++)
                {
                    data[i] = ((NoahLinkAdaptor*)adaptor)->m_ManufacturingData[i];
                }
                rc = max_n;
            }
            return rc;
        }

        public static unsafe BleCommunicationAdaptorState BleNoahLinkCommunicationAdaptor_GetState(void* adaptor)
        {
            return ((NoahLinkAdaptor*)adaptor)->State;
        }

        public static unsafe sbyte* BleNoahLinkCommunicationAdaptor_GetErrorDescription(void* adaptor)
        {
            sbyte* description;
            // Unlike the other accessors, the description is returned only while Corrupted and is
            // null in every other state; it points into the adaptor's fixed buffer.
            if (((NoahLinkAdaptor*)adaptor)->State == BleCommunicationAdaptorState.Corrupted)
            {
                description = ((NoahLinkAdaptor*)adaptor)->m_sErrorDescription;
            }
            else
            {
                description = null;
            }
            return description;
        }

        public static unsafe void BleNoahLinkCommunicationAdaptor_Connect(void* adaptor)
        {
            ((NoahLinkAdaptor*)adaptor)->CommAdaptorConnect();
        }

        public static unsafe void BleNoahLinkCommunicationAdaptor_Disconnect(void* adaptor)
        {
            ((NoahLinkAdaptor*)adaptor)->CommAdaptorDisconnect();
        }

        public static unsafe uint BleNoahLinkCommunicationAdaptor_Read(void* adaptor, sbyte* serviceUuid, sbyte* charUuid, byte* data, uint n, BleError* error)
        {
            return ((NoahLinkAdaptor*)adaptor)->CommAdaptorRead(serviceUuid, charUuid, data, n, error);
        }

        public static unsafe void BleNoahLinkCommunicationAdaptor_Write(void* adaptor, sbyte* serviceUuid, sbyte* charUuid, byte* data, uint n, BleError* error)
        {
            ((NoahLinkAdaptor*)adaptor)->CommAdaptorWrite(serviceUuid, charUuid, data, n, error);
        }

        public static unsafe void BleNoahLinkCommunicationAdaptor_Receive(void* adaptor, byte* data, uint n, BleError* error)
        {
            ((NoahLinkAdaptor*)adaptor)->CommAdaptorReceive(data, n, error);
        }

        public static unsafe void BleNoahLinkCommunicationAdaptor_Send(void* adaptor, byte cmd, byte* data, uint n, BleError* error)
        {
            ((NoahLinkAdaptor*)adaptor)->CommAdaptorSend(cmd, data, n, error);
        }

        public static unsafe bool BleNoahLinkCommunicationAdaptor_SupportV2(void* adaptor)
        {
            return ((NoahLinkAdaptor*)adaptor)->CommAdaptorSupportV2();
        }

        /// <summary>
        /// Reports the long-command size last computed by UpdateMaxLongCmdSize, truncated to uint.
        /// </summary>
        public static unsafe uint BleNoahLinkCommunicationAdaptor_Send2MTU(void* adaptor)
        {
            return (uint)((NoahLinkAdaptor*)adaptor)->MaxLongCmdSize;
        }

        public static unsafe uint BleNoahLinkCommunicationAdaptor_Receive2(void* adaptor, byte* data, uint n, BleError* error)
        {
            return ((NoahLinkAdaptor*)adaptor)->CommAdaptorReceive2(data, n, error);
        }

        public static unsafe void BleNoahLinkCommunicationAdaptor_Send2(void* adaptor, byte* data, uint n, BleError* error)
        {
            ((NoahLinkAdaptor*)adaptor)->CommAdaptorSend2(data, n, error);
        }

        /// <summary>
        /// Stores the caller's pointer as is, so the delegate struct must stay valid for as long as
        /// the adaptor may call it.
        /// </summary>
        public static unsafe void BleNoahLinkCommunicationAdaptor_RegisterDelegate(void* adaptor, BleCommunicationAdaptorDelegate* @delegate)
        {
            ((NoahLinkAdaptor*)adaptor)->m_pDelegates = @delegate;
        }

        /// <summary>
        /// Null is ignored; after Destroy and the free, the pointer must not be used again.
        /// </summary>
        public static unsafe void BleNoahLinkCommunicationAdaptor_Delete(void* adaptor)
        {
            if (adaptor != null)
            {
                ((NoahLinkAdaptor*)adaptor)->Destroy();
                Marshal.FreeHGlobal(new IntPtr(adaptor));
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The handle must come from GCHandle.ToIntPtr; a target of a different type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        internal static T GetTarget<T>(IntPtr handle)
        {
            return (T)GCHandle.FromIntPtr(handle).Target;
        }

        internal static void SetTarget(IntPtr handle, object target)
        {
            // Changes the target in place, so the IntPtr stored in a struct keeps pointing at the
            // newest object.
            GCHandle gcHandle = GCHandle.FromIntPtr(handle);
            gcHandle.Target = target;
        }

        internal static string GetIdentityFileName(IBleDevice device)
        {
            // For example, address "AA:BB" with address type Public gives "AA:BB-Public.xml",
            // resolved against the current directory.
            return device.Address + "-" + device.AddressType.ToString() + ".xml";
        }

        internal static DeviceIdentity LoadIdentity(IBleDevice device)
        {
            string fileName = GetIdentityFileName(device);
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceIdentity));
            // A missing file throws FileNotFoundException, and malformed XML makes Deserialize
            // throw; neither is caught here.
            using (StreamReader reader = new StreamReader(fileName))
            {
                return (DeviceIdentity)serializer.Deserialize(reader);
            }
        }

        internal static bool PathsEqual(string p1, string p2)
        {
            // Compares full paths ignoring case and trailing separators, so "C:\a\" equals
            // "c:\A".
            return string.Compare(Path.GetFullPath(p1).TrimEnd('\\', '/'), Path.GetFullPath(p2).TrimEnd('\\', '/'), StringComparison.InvariantCultureIgnoreCase) == 0;
        }
        #endregion

        #region COBS
        /// <summary>
        /// Resets a decoder over a caller-owned buffer of n bytes: no error, write index 0,
        /// zero_ptr 1 and an empty block code.
        /// </summary>
        internal static unsafe void cobs_init(cobs_t* c, void* buf, uint n)
        {
            c->buf = buf;
            c->buf_size = n;
            c->err = cobs_error_e.COBS_ERR_NONE;
            c->ptr = 0;
            c->zero_ptr = 1;
            c->code = 0;
        }

        internal static unsafe cobs_error_e cobs_error(cobs_t* c)
        {
            return c->err;
        }

        internal static unsafe uint cobs_dec_finish(cobs_t* c)
        {
            // The final block is complete only when the bytes written since zero_ptr equal code
            // minus one; with code 4, zero_ptr 1 and ptr 4, 4-1 equals 4-1, so it passes.
            uint length = (uint)c->ptr;
            if ((int)length - c->zero_ptr != c->code - 1)
            {
                c->err = cobs_error_e.COBS_ERR_DEC_UNDERRUN;
            }

            uint rc;
            // Any error, whether raised here or earlier, makes the result 0, so callers must check
            // cobs_error to tell an empty frame from a failure.
            if (c->err == cobs_error_e.COBS_ERR_NONE)
            {
                rc = length;
            }
            else
            {
                rc = 0u;
            }
            return rc;
        }
        #endregion

        #region Nested Types
        public unsafe partial struct NoahLinkAdaptor
        {
            private const LedPattern DisconnectedLedPattern = LedPattern.Disconnected;
            private const LedPattern ReceivedLedPattern = LedPattern.Received;

            /// <summary>
            /// Each IntPtr handle field is resolved by the property of the same meaning through
            /// GetTarget, so its GCHandle must stay allocated while the adaptor lives.
            /// </summary>
            internal IntPtr m_hServiceUuid;

            internal IntPtr m_hCmdRecvUuid;

            internal IntPtr m_hLongCmdUuid;

            internal IntPtr m_hWriteWithoutResponseUuid;

            internal sbyte* m_sIdentity;

            internal sbyte* m_sName;

            /// <summary>
            /// Up to 40 bytes of manufacturing data; m_iManufacturingDataLength says how many of
            /// them are in use.
            /// </summary>
            internal fixed byte m_ManufacturingData[40];

            internal int m_iManufacturingDataLength;

            internal IntPtr m_hDevice;

            internal IntPtr m_hCpDevice;

            /// <summary>
            /// Released by OnDisconnected and OnUsbDisconnected so that a waiting operation wakes
            /// when the link goes down.
            /// </summary>
            internal IntPtr m_hSemaphore;

            internal BleCommunicationAdaptorDelegate* m_pDelegates;

            internal IntPtr m_hCharacteristicCallBacks;

            /// <summary>
            /// Checked by most entry points; Corrupted makes them return early with empty results
            /// or Fail.
            /// </summary>
            internal BleCommunicationAdaptorState m_eState;

            internal fixed sbyte m_sErrorDescription[256];

            /// <summary>
            /// Written only by UpdateMaxLongCmdSize and read through MaxLongCmdSize.
            /// </summary>
            internal int m_iMaxLongCmdSize;

            internal bool m_bUsbDisconnected;

            internal int MaxLongCmdSize
            {
                get { return m_iMaxLongCmdSize; }
            }

            internal sbyte* Identity
            {
                get { return m_sIdentity; }
            }

            internal sbyte* Name
            {
                get { return m_sName; }
            }

            internal int ManufacturingDataLength
            {
                get { return m_iManufacturingDataLength; }
            }

            internal IBleDevice Device
            {
                get { return GetTarget<IBleDevice>(m_hDevice); }
            }

            internal ICPDevice CpDevice
            {
                get { return GetTarget<ICPDevice>(m_hCpDevice); }
            }

            internal BleCommunicationAdaptorState State
            {
                get { return m_eState; }
                set { m_eState = value; }
            }

            internal SemaphoreSlim Semaphore
            {
                get { return GetTarget<SemaphoreSlim>(m_hSemaphore); }
            }

            internal List<CharacteristicCallBack> CharacteristicCallBacks
            {
                get { return GetTarget<List<CharacteristicCallBack>>(m_hCharacteristicCallBacks); }
            }

            internal Uuid ServiceUuid
            {
                get { return GetTarget<Uuid>(m_hServiceUuid); }
            }

            internal Uuid CmdRecvUuid
            {
                get { return GetTarget<Uuid>(m_hCmdRecvUuid); }
            }

            internal Uuid LongCmdUuid
            {
                get { return GetTarget<Uuid>(m_hLongCmdUuid); }
            }

            internal Uuid WriteWithoutResponseUuid
            {
                get { return GetTarget<Uuid>(m_hWriteWithoutResponseUuid); }
            }

            internal void CommAdaptorDisconnect()
            {
                // Disconnecting marks the request; the move to Disconnected happens later in
                // OnDisconnected, while a failing Disconnect call leaves the adaptor Corrupted
                // with the exception text.
                SetState(BleCommunicationAdaptorState.Disconnecting, null);
                try
                {
                    Device.Disconnect();
                }
                catch (Exception ex)
                {
                    SetState(BleCommunicationAdaptorState.Corrupted, ex.ToString());
                }
            }

            internal void OnDisconnected()
            {
                // Turns off notifications on every registered characteristic before the list and
                // the service cache are cleared, so no stale callbacks remain.
                foreach (CharacteristicCallBack callBack in CharacteristicCallBacks)
                {
                    callBack.characteristic.DisableNotification();
                }
                CharacteristicCallBacks.Clear();
                Device.ForgetServices();
                // Wakes any waiter before the state changes; if setting the LEDs then fails, the
                // final state is Corrupted rather than Disconnected.
                Semaphore.Release();
                SetState(BleCommunicationAdaptorState.Disconnected, null);
                try
                {
                    CpDevice.LED.SetLeds(DisconnectedLedPattern);
                }
                catch (Exception ex)
                {
                    SetState(BleCommunicationAdaptorState.Corrupted, ex.ToString());
                }
            }

            internal void UpdateMaxLongCmdSize(int maxRxOctets, int maxTxOctets)
            {
                int mtuSize = Device.MtuSize;
                int bufBlockSize;
                // Uses the smaller of the receive and transmit octet limits as the block size.
                if (maxRxOctets <= maxTxOctets)
                {
                    bufBlockSize = maxRxOctets;
                }
                else
                {
                    bufBlockSize = maxTxOctets;
                }

                // Integer math: MTU 247 with a block of 27 gives (251/27)*27 - 7 = 9*27 - 7 = 236;
                // a block size of 0 throws DivideByZeroException.
                m_iMaxLongCmdSize = (mtuSize + 4) / bufBlockSize * bufBlockSize - 7;
            }

            internal uint CommAdaptorRead(sbyte* serviceUuid, sbyte* charUuid, byte* data, uint n, BleError* error)
            {
                *error = BleError.Fail;
                if (m_eState == BleCommunicationAdaptorState.Corrupted)
                {
                    return 0u;
                }

                try
                {
                    // The GATT collections are looked up by UUID string, and a missing entry
                    // yields null, which is mapped to a specific error code.
                    IService service = ((GattCollection<IService>)Device.Services)[new string(serviceUuid)];
                    if (service == null)
                    {
                        *error = BleError.ServiceNotFound;
                        return 0u;
                    }

                    ICharacteristic characteristic = ((GattCollection<ICharacteristic>)service.Characteristics)[new string(charUuid)];
                    if (characteristic == null)
                    {
                        *error = BleError.CharacteristicNotFound;
                        return 0u;
                    }

                    IEnumerator<byte> bytes = characteristic.ReadValue().Data.GetEnumerator();
                    uint count = 0u;
                    // Copies at most n bytes; any further bytes of the characteristic value are
                    // dropped without notice.
                    while (bytes.MoveNext() && count < n)
                    {
                        data[count] = bytes.Current;
                        count++;
                    }
                    *error = BleError.None;
                    return count;
                }
                catch (Exception)
                {
                    *error = BleError.Fail;
                }
                return 0u;
            }

            internal void CommAdaptorWrite(sbyte* serviceUuid, sbyte* charUuid, byte* data, uint n, BleError* error)
            {
                *error = BleError.Fail;
                if (m_eState == BleCommunicationAdaptorState.Corrupted)
                {
                    return;
                }

                try
                {
                    IService service = ((GattCollection<IService>)Device.Services)[new string(serviceUuid)];
                    // When the service is not found, the error stays at the preset Fail instead of
                    // becoming ServiceNotFound.
                    if (service != null)
                    {
                        ICharacteristic characteristic = ((GattCollection<ICharacteristic>)service.Characteristics)[new string(charUuid)];
                        if (characteristic != null)
                        {
                            byte[] buffer = new byte[(int)n];
                            Marshal.Copy(new IntPtr(data), buffer, 0, (int)n);
                            // Characteristics whose UUID matches the write-without-response UUID
                            // are written unacknowledged, and all others use an acknowledged
                            // write.
                            if (characteristic.Uuid == WriteWithoutResponseUuid)
                            {
                                characteristic.WriteValueWithoutResponse(buffer);
                            }
                            else
                            {
                                characteristic.WriteValue(buffer);
                            }
                            *error = BleError.None;
                        }
                        else
                        {
                            *error = BleError.CharacteristicNotFound;
                        }
                    }
                }
                catch (Exception)
                {
                    *error = BleError.Fail;
                }
            }

            /// <summary>
            /// Fills exactly n bytes by reading the command characteristic repeatedly, because a
            /// single read may return fewer bytes than requested.
            /// </summary>
            internal void CommAdaptorReceive(byte* data, uint n, BleError* error)
            {
                *error = BleError.Fail;
                if (m_eState == BleCommunicationAdaptorState.Corrupted)
                {
                    return;
                }

                try
                {
                    // Uses the stored service and command UUIDs; if the service is missing, the
                    // null dereference is caught below and reported as Fail.
                    ICharacteristic characteristic = ((GattCollection<ICharacteristic>)((GattCollection<IService>)Device.Services)[ServiceUuid].Characteristics)[CmdRecvUuid];
                    while (n > 0u)
                    {
                        IReadOnlyCollection<byte> value = characteristic.ReadValue().Data;
                        // An empty read would loop forever, so it marks the adaptor Corrupted,
                        // sets the LEDs and returns with the error still Fail.
                        if (value.Count == 0)
                        {
                            SetState(BleCommunicationAdaptorState.Corrupted, "0 length cmd_recv length");
                            CpDevice.LED.SetLeds(ReceivedLedPattern);
                            return;
                        }

                        IEnumerator<byte> bytes = value.GetEnumerator();
                        // With n 10 and two 6-byte reads, the first read copies 6 and the second
                        // copies 4; its remaining 2 bytes are discarded.
                        while (bytes.MoveNext() && n > 0u)
                        {
                            *data = bytes.Current;
                            data++;
                            n--;
                        }
                    }
                    CpDevice.LED.SetLeds(ReceivedLedPattern);
                    *error = BleError.None;
                }
                catch (Exception)
                {
                    *error = BleError.Fail;
                }
            }

            internal bool CommAdaptorSupportV2()
            {
                // True when the service offers the long-command characteristic; a missing service
                // makes this throw, and nothing here catches it.
                return ((GattCollection<ICharacteristic>)((GattCollection<IService>)Device.Services)[ServiceUuid].Characteristics)[LongCmdUuid] != null;
            }

            internal void OnUsbDisconnected(string message)
            {
                // Records the USB message through the Corrupted state, then moves to Disconnected
                // and sets the flag, so callers see a disconnected adaptor.
                SetState(BleCommunicationAdaptorState.Corrupted, "Noahlink Wireless disconnected from USB");
                SetState(BleCommunicationAdaptorState.Disconnected, null);
                m_bUsbDisconnected = true;
                // Wakes any operation blocked on the semaphore, as OnDisconnected does for a
                // normal disconnect.
                Semaphore.Release();
            }
        }

        public unsafe partial struct Manager
        {
            /// <summary>
            /// GCHandle to the device object; IsValid treats a null target as a failed manager.
            /// </summary>
            internal IntPtr m_hCpDevice;

            /// <summary>
            /// GCHandle whose target is replaced by each StartScan, so the handle value stays fixed
            /// while the result object changes.
            /// </summary>
            internal IntPtr m_hScanResult;

            /// <summary>
            /// Passed to each new ScanResult created by StartScan.
            /// </summary>
            internal int m_iScanOption;

            /// <summary>
            /// GCHandle to the handler currently subscribed to scan updates, kept so that the same
            /// delegate can later be unsubscribed.
            /// </summary>
            internal IntPtr m_hDeviceFoundHandler;

            internal ICPDevice CpDevice
            {
                get { return GetTarget<ICPDevice>(m_hCpDevice); }
            }

            internal ScanResult LastScan
            {
                get { return GetTarget<ScanResult>(m_hScanResult); }
                set { SetTarget(m_hScanResult, value); }
            }

            internal EventHandler<ScannedDeviceUpdateEventArgs> DeviceFoundHandler
            {
                get { return GetTarget<EventHandler<ScannedDeviceUpdateEventArgs>>(m_hDeviceFoundHandler); }
                set { SetTarget(m_hDeviceFoundHandler, value); }
            }

            // Not inlined: Mono would otherwise load the driver's types while compiling
            // GetSharedInstance, before AssemblyLoadResolve has installed the resolver.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal bool IsValid()
            {
                return CpDevice != null;
            }

            internal void StartScan()
            {
                try
                {
                    // Each scan replaces the previous result and handler, so only the newest scan
                    // collects found devices; the earlier handler is removed first.
                    if (IsValid())
                    {
                        CpDevice.OnScannedDevicesUpdates -= DeviceFoundHandler;
                        LastScan = new ScanResult(m_iScanOption);
                        DeviceFoundHandler = new EventHandler<ScannedDeviceUpdateEventArgs>(LastScan.DeviceFoundEvent);
                        CpDevice.OnScannedDevicesUpdates += DeviceFoundHandler;
                        // Scanning starts only after the new handler is attached, so no early
                        // updates are lost.
                        CpDevice.StartScanning(true);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Noahlink error: {0}", ex.ToString());
                }
            }

            internal void StopScan()
            {
                try
                {
                    if (IsValid())
                    {
                        CpDevice.StopScanning();
                        // Removes the handler stored by the latest StartScan, the only one
                        // attached.
                        CpDevice.OnScannedDevicesUpdates -= DeviceFoundHandler;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Noahlink error: {0}", ex.ToString());
                }
            }

            /// <summary>
            /// Returns a newly allocated adaptor for the first scanned device whose address matches
            /// exactly (ordinal, case-sensitive), or null when the manager is invalid, no device
            /// matches, or an exception occurs.
            /// </summary>
            internal void* Connect(sbyte* uuid)
            {
                try
                {
                    if (IsValid())
                    {
                        string address = new string(uuid);
                        foreach (IBleDevice device in CpDevice.ScannedDevices)
                        {
                            if (device.Address == address)
                            {
                                // The caller owns this block and must release it with
                                // BleNoahLinkCommunicationAdaptor_Delete; if Initialize throws, it
                                // is freed here and the catch returns null.
                                var adaptor = (NoahLinkAdaptor*)Marshal.AllocHGlobal(sizeof(NoahLinkAdaptor)).ToPointer();
                                bool constructed = false;
                                try
                                {
                                    adaptor->Initialize(device, CpDevice);
                                    constructed = true;
                                }
                                finally
                                {
                                    if (!constructed)
                                    {
                                        Marshal.FreeHGlobal(new IntPtr(adaptor));
                                    }
                                }
                                return adaptor;
                            }
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Noahlink error: {0}", ex.ToString());
                    return null;
                }
            }
        }

        /// <summary>
        /// Decoder state for COBS framing: buf and buf_size describe the output, ptr counts the
        /// bytes written, code holds the current block code, zero_ptr marks the start of the block,
        /// and err stays set once it fails.
        /// </summary>
        internal unsafe struct cobs_t
        {
            public void* buf;

            public uint buf_size;

            public int zero_ptr;

            public int ptr;

            public byte code;

            public cobs_error_e err;
        }

        /// <summary>
        /// COBS_ERR_NONE is zero, so a zeroed cobs_t starts with no error.
        /// </summary>
        internal enum cobs_error_e
        {
            COBS_ERR_NONE,
            COBS_ERR_DEC_OVERRUN,
            COBS_ERR_DEC_UNDERRUN,
            COBS_ERR_DEC_UNEXPECTED_ZERO,
            COBS_ERR_ENC_OVERRUN,
        }
        #endregion
    }
}
