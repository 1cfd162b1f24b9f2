using GalnoZo.Business;
using GalnoZo.DAL;
using GalnoZo.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

namespace GalnoZo.Com
{
    /// <summary>
    /// The new service's device path: commands built by the fitting library
    /// (ComputeDockingManager) travel to the earbuds through the Bluetooth dongle
    /// (TransferManager), and their answers come back through the library. Side 0 is the left
    /// ear and 1 the right; both are in the one pair of earbuds.
    /// </summary>
    public class ProductManagerNew
    {
        private static ProductManagerNew instance = null;

        /// <summary>
        /// The connected earbuds' address, as uppercase hex with no separators.
        /// </summary>
        public string _IpAddress = string.Empty;
        public bool _IsConnected = false;
        /// <summary>
        /// Whether the data channel to the connected earbuds is open.
        /// </summary>
        public bool _IsCreateSPP = false;
        /// <summary>
        /// The model of the loaded product (the product's UID, or for a demo the UID it stands
        /// for); 0 when none is loaded.
        /// </summary>
        public int _ProductModel = 0;
        public bool _usbRemove = false;
        public ManagementEventWatcher _usbRemoveWatcher = null;

        private Personalize_Info _fitting;
        private int _fittingMemory;
        private int _memories;
        private int _downloadDone;
        private int _downloadTotal;

        /// <summary>
        /// Watches for USB devices being removed, so the front end can be told the dongle may be
        /// gone.
        /// </summary>
        private ProductManagerNew()
        {
            try
            {
                _usbRemoveWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3"));
                _usbRemoveWatcher.EventArrived += (sender, e) => _usbRemove = true;
                _usbRemoveWatcher.Start();
            }
            catch (Exception ex)
            {
                Loger.instance.Value.Error("The USB removal watcher does not run: " + ex.Message);
            }
        }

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

        #region Dongle and link
        /// <summary>
        /// A control request to the dongle (tag 0x10), waiting for its reply (tag2 | 0x8000); the
        /// reply's first byte is 0 when the request was done.
        /// </summary>
        private void Control(int tag2, string address = null)
        {
            string error = TransferManager.Instance.SendData(0x10, tag2, address == null ? 1 : 6, address == null ? null : Tool.HexStringToByteArray(address));
            if (!string.IsNullOrEmpty(error))
            {
                throw new Exception(error);
            }
            List<DongelRecvEntity> reply = TransferManager.Instance.GetResult(0x10, tag2 | 0x8000);
            if (reply == null || reply.Count == 0)
            {
                throw new Exception("The Bluetooth dongle did not answer.");
            }
            if (reply[0].byterecv_data[0] != 0)
            {
                throw new Exception("The earbuds are not in range.");
            }
        }

        /// <summary>
        /// Resets the dongle: it stops scanning and drops its link.
        /// </summary>
        public void InitDongle()
        {
            Control(0x05);
            _IsConnected = false;
            _IsCreateSPP = false;
        }

        public void StartScan()
        {
            if (_ProductModel == 0)
            {
                throw new Exception("Please load a product first.");
            }
            Control(0x01);
        }

        public void EndScan()
        {
            Control(0x02);
        }

        public void ReScan()
        {
            EndScan();
            ClearBluetoothList(0);
            StartScan();
        }

        /// <summary>
        /// The earbuds of the loaded model found so far, each once.
        /// </summary>
        public string GetBluetoothList()
        {
            return JsonConvert.SerializeObject(TransferManager.Instance._lstReturnBluetoothEntity.ToList());
        }

        /// <summary>
        /// Forgets the earbuds found by the scans.
        /// </summary>
        public void ClearBluetoothList(int type)
        {
            TransferManager.Instance._lstReturnBluetoothEntity.Clear();
            TransferManager.Instance._lstBluetoothAddress.Clear();
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 30 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Connects the earbuds of the address; the link state the dongle reports decides.
        /// </summary>
        public bool Connect(int communicationPort, string programmer, string ip)
        {
            _IpAddress = ip.ToUpperInvariant();
            _IsCreateSPP = false;
            Control(0x03, _IpAddress);
            return WaitFor(() => _IsConnected);
        }

        public void Close(int communicationPort, string ip)
        {
            Control(0x04, ip.ToUpperInvariant());
            WaitFor(() => !_IsConnected);
            _IsConnected = false;
            _IpAddress = string.Empty;
        }

        /// <summary>
        /// Sends a function of the fitting library to the earbuds and answers the library's reading
        /// of their reply (JSON), or null when no answer is wanted.
        /// </summary>
        private string Call(V_FUNC_TYPE_T function, object request, bool answer = true)
        {
            if (!_IsConnected)
            {
                throw new Exception("The earbuds are not connected.");
            }
            if (!_IsCreateSPP)
            {
                Control(0x08, _IpAddress);
                _IsCreateSPP = true;
            }
            CallEntity call = ComputeDockingManager.Instance.Call((int)function, Json(request));
            if (!answer)
            {
                TransferManager.Instance.GetBigDataNotReturn(call.send_bytes, call.bytesend_data, _IpAddress);
                return null;
            }
            byte[] reply = TransferManager.Instance.GetBigData(call.send_bytes, call.bytesend_data, _IpAddress);
            return Tool.BytesToString(ComputeDockingManager.Instance.Rsp(reply, (int)function));
        }

        private static byte[] Json(object request)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request) + "\0");
        }

        private static string Ear(int communicationPort)
        {
            return communicationPort == 0 ? "L" : "R";
        }
        #endregion

        #region Product and fitting
        /// <summary>
        /// Loads a product into the fitting library; a demo product takes the model, frequencies
        /// and memories of the product it stands for.
        /// </summary>
        public void PluginProduct(ProductNewInfoEntity info, int productID, int tryOutUID, bool reload)
        {
            if (reload && ComputeDockingManager.instance != null)
            {
                ComputeDockingManager.instance.FreeLibrary();
                ComputeDockingManager.instance = null;
            }
            _ProductModel = info.IsDemoType == 1 ? tryOutUID : productID;
            ProductNewInfoEntity product = BasicConstant.productNewList.FirstOrDefault(p => p.UID == _ProductModel) ?? info;
            _memories = product.ModeName == null ? 0 : product.ModeName.Length;
            ComputeDockingManager.Instance.Call((int)V_FUNC_TYPE_T.V_FUNC_PLUGIN_PRODUCT, Json(new { Frequency = product.FreqPts ?? new[] { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 } }));
            _fitting = null;
        }

        /// <summary>
        /// The fitting library's calculation of a memory. This fitting is the one later writes
        /// put in the earbuds.
        /// </summary>
        public FittingCalculationListEntity FittingCalculation(Personalize_Info info, int memoryId)
        {
            CallEntity call = ComputeDockingManager.Instance.Call((int)V_FUNC_TYPE_T.V_FUNC_FITTING_CALCULATION, Json(new { memory = memoryId, audiogram = new ComMethod().GetListening(info.CustomerID), fitting = info }));
            _fitting = info;
            _fittingMemory = memoryId;
            return JsonConvert.DeserializeObject<FittingCalculationListEntity>(Tool.BytesToString(call.result_data));
        }

        private Personalize_Info Fitting()
        {
            if (_fitting == null)
            {
                throw new Exception("Please calculate the fitting first.");
            }
            return _fitting;
        }

        /// <summary>
        /// Writes the product's memories of the fitting for one ear into the earbuds.
        /// </summary>
        public void WriteParam(int communicationPort)
        {
            Personalize_Info fitting = Fitting();
            Listening_Info audiogram = new ComMethod().GetListening(fitting.CustomerID);
            int memories = Math.Min(_memories, fitting.FittingMode == null ? 0 : fitting.FittingMode.Count);
            _downloadDone = 0;
            _downloadTotal = memories;
            for (int memory = 0; memory < memories; memory++)
            {
                Call(V_FUNC_TYPE_T.V_FUNC_WRITE_PARAM, new { ear = Ear(communicationPort), memory = memory, audiogram = audiogram, fitting = fitting });
                _downloadDone = memory + 1;
            }
        }

        /// <summary>
        /// Lets the ear try the memory of the last calculation, without storing it.
        /// </summary>
        public void FastDownLoad(int communicationPort)
        {
            Personalize_Info fitting = Fitting();
            _downloadDone = 0;
            _downloadTotal = 1;
            Call(V_FUNC_TYPE_T.V_FUNC_FAST_DOWNLOAD, new { ear = Ear(communicationPort), memory = _fittingMemory, audiogram = new ComMethod().GetListening(fitting.CustomerID), fitting = fitting });
            _downloadDone = 1;
        }

        /// <summary>
        /// The progress of the running or last write, in percent.
        /// </summary>
        public int GetDownloadSchedule()
        {
            return _downloadTotal == 0 ? 0 : _downloadDone * 100 / _downloadTotal;
        }

        /// <summary>
        /// The client's stored fitting, as the new service answers it.
        /// </summary>
        private static Personalize_Info Record(string customerID)
        {
            DataTable stored = new DALNewUtlity().GetPersonalize_Info(customerID, string.Empty);
            if (stored.Rows.Count == 0)
            {
                throw new Exception("Fitting data does not exist.");
            }
            ResultEntity result = new ApiServiceNewDelegate().GetPersonalize_Info(new Personalize_Info { CustomerID = customerID, ProductID = stored.Rows[0]["ProductID"].ToString(), TryOutUID = stored.Rows[0]["TryOutUID"].ToString() });
            if (result.code != 1)
            {
                throw new Exception(result.message);
            }
            return JsonConvert.DeserializeObject<Personalize_Info>(result.data);
        }

        /// <summary>
        /// What the earbuds keep for an ear: the fitting of each of the product's memories that
        /// they store, read one memory at a time.
        /// </summary>
        private Dictionary<int, JObject> Stored(int communicationPort)
        {
            Dictionary<int, JObject> stored = new Dictionary<int, JObject>();
            for (int memory = 0; memory < _memories; memory++)
            {
                JToken device = JObject.Parse(Call(V_FUNC_TYPE_T.V_FUNC_READ_PARAM, new { ear = Ear(communicationPort), memory = memory }))["device"];
                if (device.Type == JTokenType.Object)
                {
                    stored[memory] = (JObject)device;
                }
            }
            return stored;
        }

        private static readonly string[] Curves = { "GLow", "GMid", "GHigh", "MPO" };
        private static readonly string[] SideSettings = { "SceneAI", "SpecialFlag" };
        private static readonly string[] Settings = { "Volume_Control", "Sound_Volume", "Usage_Statistics" };

        /// <summary>
        /// Reads the earbuds' fitting of one ear back into the client's record: the curves and
        /// settings from memory 0, the fine tuning of every stored memory.
        /// </summary>
        public void ReadDeviceData(int communicationPort, string customerID)
        {
            string ear = "_" + Ear(communicationPort);
            Personalize_Info record = Record(customerID);
            foreach (KeyValuePair<int, JObject> memory in Stored(communicationPort).Where(m => m.Key < record.FittingMode.Count))
            {
                foreach (JProperty field in ((JObject)memory.Value["Mode"]).Properties())
                {
                    typeof(FittingMode).GetProperty(field.Name + ear).SetValue(record.FittingMode[memory.Key], (int)field.Value);
                }
                if (memory.Key != 0)
                {
                    continue;
                }
                foreach (string name in Curves)
                {
                    typeof(FittingGlobal).GetProperty(name + ear).SetValue(record.FittingGlobal, memory.Value[name].ToObject<int[]>());
                }
                foreach (string name in SideSettings)
                {
                    typeof(FittingGlobal).GetProperty(name + ear).SetValue(record.FittingGlobal, (int)memory.Value[name]);
                }
                foreach (string name in Settings)
                {
                    typeof(FittingGlobal).GetProperty(name).SetValue(record.FittingGlobal, (int)memory.Value[name]);
                }
            }
            if (!new DALNewUtlity().UpdatePersonalize_Info(record))
            {
                throw new Exception("Fail to edit fitting data.");
            }
        }

        /// <summary>
        /// Compares the earbuds' fitting of one ear with the record of the client of the last
        /// calculation; the message lists the differences and is empty when they agree.
        /// </summary>
        public bool ValidationDeviceData(int communicationPort, ref string message)
        {
            string ear = "_" + Ear(communicationPort);
            Personalize_Info record = Record(Fitting().CustomerID);
            Dictionary<int, JObject> stored = Stored(communicationPort);
            List<string> differences = new List<string>();
            for (int memory = 0; memory < Math.Min(_memories, record.FittingMode.Count); memory++)
            {
                JObject device;
                if (!stored.TryGetValue(memory, out device))
                {
                    differences.Add(string.Format("Memory {0}: not in the earbuds", memory + 1));
                    continue;
                }
                Dictionary<string, string> expected = typeof(FittingMode).GetProperties().Where(p => p.Name.EndsWith(ear)).ToDictionary(p => "Mode." + p.Name.Substring(0, p.Name.Length - 2), p => p.GetValue(record.FittingMode[memory]).ToString());
                if (memory == 0)
                {
                    foreach (string name in Curves)
                    {
                        expected[name] = JsonConvert.SerializeObject(typeof(FittingGlobal).GetProperty(name + ear).GetValue(record.FittingGlobal) ?? new int[8]);
                    }
                    foreach (string name in SideSettings)
                    {
                        expected[name] = typeof(FittingGlobal).GetProperty(name + ear).GetValue(record.FittingGlobal).ToString();
                    }
                    foreach (string name in Settings)
                    {
                        expected[name] = typeof(FittingGlobal).GetProperty(name).GetValue(record.FittingGlobal).ToString();
                    }
                }
                foreach (KeyValuePair<string, string> value in expected)
                {
                    string actual = device.SelectToken(value.Key).ToString(Formatting.None);
                    if (actual != value.Value)
                    {
                        differences.Add(string.Format("Memory {0} {1}: earbuds {2}, record {3}", memory + 1, value.Key, actual, value.Value));
                    }
                }
            }
            message = string.Join("; ", differences);
            return differences.Count == 0;
        }
        #endregion

        #region Tests and settings
        public void StartTestListening()
        {
            Call(V_FUNC_TYPE_T.V_FUNC_TONE_START, new { });
        }

        public void OnPlay(int communicationPort, int frequency, int amplitude)
        {
            Call(V_FUNC_TYPE_T.V_FUNC_TONE_PLAY, new { ear = Ear(communicationPort), frequency = frequency, amplitude = amplitude }, false);
        }

        public void EndTestListening()
        {
            Call(V_FUNC_TYPE_T.V_FUNC_TONE_STOP, new { });
        }

        public void InitFeedback(int communicationPort)
        {
            Call(V_FUNC_TYPE_T.V_FUNC_FEEDBACK_INIT, new { ear = Ear(communicationPort) });
        }

        /// <summary>
        /// Measures the feedback path of one ear in a memory, keeps it for the client, ear and
        /// memory, and answers the eight values.
        /// </summary>
        public string StartFeedback(int communicationPort, string customerID, int memory)
        {
            double[] values = JObject.Parse(Call(V_FUNC_TYPE_T.V_FUNC_FEEDBACK_START, new { ear = Ear(communicationPort), memory = memory }))["values"].ToObject<double[]>();
            new DALNewUtlity().UpdateFeedBack_Info(customerID, Ear(communicationPort), memory, values);
            return JsonConvert.SerializeObject(values);
        }

        public void EndFeedback(int communicationPort)
        {
            Call(V_FUNC_TYPE_T.V_FUNC_FEEDBACK_END, new { ear = Ear(communicationPort) });
        }

        /// <summary>
        /// The client's feedback paths of the memories asked for, per ear.
        /// </summary>
        public string GetFeedbackInfo(string customerID, int[] memory_L, int[] memory_R)
        {
            DataTable rows = new DALNewUtlity().GetFeedBackMemory_Info(customerID);
            Func<string, int[], object> ear = (side, memories) => rows.Rows.Cast<DataRow>()
                .Where(r => r["ColumnType"].ToString() == side && (memories ?? new int[0]).Contains(Tool.ToInt(r["Memory"])))
                .Select(r => new { Memory = Tool.ToInt(r["Memory"]), FeedBack = Enumerable.Range(1, 8).Select(i => Tool.ToDouble(r["Array_" + i])).ToArray() }).ToList();
            return JsonConvert.SerializeObject(new { FeedBack_L = ear("L", memory_L), FeedBack_R = ear("R", memory_R) });
        }

        public StatisticsBoardEntity StatisticsBoard(V_StatisticsBoard_OPTION_T option, int memory)
        {
            return JsonConvert.DeserializeObject<StatisticsBoardEntity>(Call(V_FUNC_TYPE_T.V_FUNC_STATISTICS, new { option = (int)option, memory = memory }));
        }

        public TrialPeriodEntity TrialPeriod(V_TrialPeriod_OPTION_T option, int onoff, int timeLimitSec)
        {
            return JsonConvert.DeserializeObject<TrialPeriodEntity>(Call(V_FUNC_TYPE_T.V_FUNC_TRIAL_PERIOD, new { option = (int)option, onoff = onoff, time_limit_sec = timeLimitSec }));
        }

        public void SetHearingAidVolume(bool enable)
        {
            Call(V_FUNC_TYPE_T.V_FUNC_VOLUME_CONTROL, new { enable = enable }, false);
        }

        public void DeviceMute(V_DeviceMute_OPTION_T option)
        {
            Call(V_FUNC_TYPE_T.V_FUNC_MUTE, new { option = (int)option }, false);
        }
        #endregion
    }
}
