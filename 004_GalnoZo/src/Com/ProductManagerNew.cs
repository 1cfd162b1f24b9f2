using GalnoZo.Entity;
using System;
using System.Management;

namespace GalnoZo.Com
{
    /// <summary>
    /// The new service's device path: commands built by the fitting library
    /// (ComputeDockingManager) travel to the earbuds through the Bluetooth dongle
    /// (TransferManager).
    /// </summary>
    public class ProductManagerNew
    {
        private static ProductManagerNew instance = null;

        private const string Pending = "The new service's device path is not there yet (issue 6).";

        /// <summary>
        /// The connected earbuds' address, as uppercase hex with no separators.
        /// </summary>
        public string _IpAddress = string.Empty;
        public bool _IsConnected = false;
        public bool _IsCreateSPP = false;
        /// <summary>
        /// The model of the loaded product; 0 when none is loaded.
        /// </summary>
        public int _ProductModel = 0;
        public bool _usbRemove = false;
        public ManagementEventWatcher _usbRemoveWatcher = null;

        public static ProductManagerNew Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProductManagerNew();
                }
                return instance;
            }
        }

        /// <summary>
        /// Forgets the earbuds found by the scans.
        /// </summary>
        public void ClearBluetoothList(int type)
        {
            TransferManager.Instance._lstReturnBluetoothEntity.Clear();
            TransferManager.Instance._lstBluetoothAddress.Clear();
        }

        public void PluginProduct(ProductNewInfoEntity info, int productID, int tryOutUID, bool reload)
        {
            throw new NotImplementedException(Pending);
        }

        public void StartScan()
        {
            throw new NotImplementedException(Pending);
        }

        public string GetBluetoothList()
        {
            throw new NotImplementedException(Pending);
        }

        public void EndScan()
        {
            throw new NotImplementedException(Pending);
        }

        public void ReScan()
        {
            throw new NotImplementedException(Pending);
        }

        public bool Connect(int communicationPort, string programmer, string ip)
        {
            throw new NotImplementedException(Pending);
        }

        public void Close(int communicationPort, string ip)
        {
            throw new NotImplementedException(Pending);
        }

        public FittingCalculationListEntity FittingCalculation(Personalize_Info info, int memoryId)
        {
            throw new NotImplementedException(Pending);
        }

        public void WriteParam(int communicationPort)
        {
            throw new NotImplementedException(Pending);
        }

        public void FastDownLoad(int communicationPort)
        {
            throw new NotImplementedException(Pending);
        }

        public int GetDownloadSchedule()
        {
            throw new NotImplementedException(Pending);
        }

        public void ReadDeviceData(int communicationPort, string customerID)
        {
            throw new NotImplementedException(Pending);
        }

        public bool ValidationDeviceData(int communicationPort, ref string message)
        {
            throw new NotImplementedException(Pending);
        }

        public void StartTestListening()
        {
            throw new NotImplementedException(Pending);
        }

        public void OnPlay(int communicationPort, int frequency, int amplitude)
        {
            throw new NotImplementedException(Pending);
        }

        public void EndTestListening()
        {
            throw new NotImplementedException(Pending);
        }

        public void InitFeedback(int communicationPort)
        {
            throw new NotImplementedException(Pending);
        }

        public string StartFeedback(int communicationPort, string customerID, int memory)
        {
            throw new NotImplementedException(Pending);
        }

        public void EndFeedback(int communicationPort)
        {
            throw new NotImplementedException(Pending);
        }

        public string GetFeedbackInfo(string customerID, int[] memory_L, int[] memory_R)
        {
            throw new NotImplementedException(Pending);
        }

        public StatisticsBoardEntity StatisticsBoard(V_StatisticsBoard_OPTION_T option, int memory)
        {
            throw new NotImplementedException(Pending);
        }

        public TrialPeriodEntity TrialPeriod(V_TrialPeriod_OPTION_T option, int onoff, int timeLimitSec)
        {
            throw new NotImplementedException(Pending);
        }

        public void SetHearingAidVolume(bool enable)
        {
            throw new NotImplementedException(Pending);
        }

        public void DeviceMute(V_DeviceMute_OPTION_T option)
        {
            throw new NotImplementedException(Pending);
        }

        public void InitDongle()
        {
            throw new NotImplementedException(Pending);
        }
    }
}
