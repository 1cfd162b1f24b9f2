using GalnoZo.Business;
using GalnoZo.DAL;
using GalnoZo.Entity;
using Newtonsoft.Json;
using SDLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GalnoZo.Com
{
    /// <summary>
    /// The old service's device path: the product's library through 003's interfaces, the
    /// devices through ConnectionManager. Side 0 is left and 1 right. The fitting of the last
    /// calculation is the one written into the devices.
    /// </summary>
    public class ProductManager
    {
        private static ProductManager instance = null;

        /// <summary>
        /// The names of the fine-tuning values of a memory, as FittingMode and the device's
        /// parameters have them (FittingMode adds _L or _R).
        /// </summary>
        private static readonly string[] ModeNames = typeof(FittingMode).GetProperties().Select(p => p.Name.Substring(0, p.Name.Length - 2)).Distinct().ToArray();

        private readonly IProductManager _productManager = ProductManagerFactory.CreateProductManager();
        private ProductEntity _productEntity;
        private IProductDefinition _definition;
        private IProduct[] _products = new IProduct[2];
        private readonly bool[] _connected = new bool[2];
        private IManufacturing _manufacturing;
        private Personalize_Info _fitting;
        private int _downloadDone;
        private int _downloadTotal;

        public static ProductManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProductManager();
                }
                return instance;
            }
        }

        #region Product and connection
        /// <summary>
        /// Loads the product's library and makes the product for both sides; connected sides are
        /// closed first.
        /// </summary>
        public void Initialize(ProductEntity objProductEntity, string libraryFile, int productIndex, string libraryKey, string programmer)
        {
            Close(0);
            Close(1);
            ILibrary library = _productManager.LoadLibraryFromFile(libraryFile);
            if (library.HasKey)
            {
                library.UnlockLibrary(libraryKey);
            }
            _definition = library.Products.Cast<IProductDefinition>().ElementAt(productIndex);
            _products = new[] { _definition.CreateProduct(), _definition.CreateProduct() };
            _productEntity = objProductEntity;
            _fitting = null;
            Loger.instance.Value.Info("Product " + objProductEntity.ProductID + " loaded from " + libraryFile + " for " + programmer);
        }

        public List<string> GetCommunicationInterface()
        {
            return Enumerable.Range(0, _productManager.GetCommunicationInterfaceCount()).Select(i => _productManager.GetCommunicationInterfaceString(i)).ToList();
        }

        /// <summary>
        /// Connects one side through ConnectionManager (detect, library id, unlock) and binds the
        /// side's product to the device.
        /// </summary>
        public bool Connect(int communicationPort, string programmer)
        {
            IProduct product = Product(communicationPort);
            ConnectionManager.Instance.Connect(_productEntity, _productManager, communicationPort == 0 ? CommunicationPort.kLeft : CommunicationPort.kRight, programmer);
            try
            {
                product.InitializeDevice(ConnectionManager.Instance.GetCommunicationAdaptor(communicationPort));
            }
            catch
            {
                ConnectionManager.Instance.Close(communicationPort);
                throw;
            }
            _connected[communicationPort] = true;
            return true;
        }

        public void Close(int communicationPort)
        {
            if (_connected[communicationPort])
            {
                _products[communicationPort].CloseDevice();
                _connected[communicationPort] = false;
            }
            ConnectionManager.Instance.Close(communicationPort);
        }

        private IProduct Product(int communicationPort)
        {
            if (_definition == null)
            {
                throw new Exception("Please load a product first.");
            }
            return _products[communicationPort];
        }

        private IProduct Device(int communicationPort)
        {
            if (!_connected[communicationPort])
            {
                throw new Exception("The " + (communicationPort == 0 ? "left" : "right") + " device is not connected.");
            }
            return _products[communicationPort];
        }

        private static IParameterList Parameters(IProduct product, int memory)
        {
            return product.Memories.Cast<IParameterMemory>().ElementAt(memory).Parameters;
        }
        #endregion

        #region Fitting
        /// <summary>
        /// The device parameters of one ear (0 left, 1 right) and memory: the half-gain rule on the
        /// audiogram (soft input a sixth of the loss more, loud input a sixth less, maximum output
        /// 100 dB plus a quarter of the loss), plus the fine tuning and the memory's volume.
        /// </summary>
        private Dictionary<string, int> Values(int ear, Personalize_Info fitting, Listening_Info audiogram, int memory)
        {
            string side = ear == 0 ? "_L" : "_R";
            HearingData hearing = audiogram.HearingData ?? new HearingData();
            int?[] loss = (ear == 0 ? hearing.HearingAir_L : hearing.HearingAir_R) ?? new int?[8];
            FittingGlobal global = fitting.FittingGlobal ?? new FittingGlobal();
            FittingMode mode = fitting.FittingMode != null && memory < fitting.FittingMode.Count ? fitting.FittingMode[memory] : new FittingMode();
            Func<string, object, int> value = (name, source) => (int)source.GetType().GetProperty(name + side).GetValue(source);
            Func<string, int, int> tuning = (name, band) => ((int[])typeof(FittingGlobal).GetProperty(name + side).GetValue(global) ?? new int[8])[band];

            Dictionary<string, int> values = ModeNames.ToDictionary(name => name, name => value(name, mode));
            values["SceneAI"] = value("SceneAI", global);
            values["SpecialFlag"] = value("SpecialFlag", global);
            for (int band = 0; band < 8; band++)
            {
                int htl = band < loss.Length ? loss[band] ?? 0 : 0;
                values["GainLow" + band] = htl / 2 + htl / 6 + tuning("GLow", band) + values["Volume"];
                values["GainMid" + band] = htl / 2 + tuning("GMid", band) + values["Volume"];
                values["GainHigh" + band] = htl / 2 - htl / 6 + tuning("GHigh", band) + values["Volume"];
                values["MPO" + band] = 100 + htl / 4 + tuning("MPO", band);
            }
            return values;
        }

        /// <summary>
        /// Sets the values into a memory of the product, each kept within its parameter's range,
        /// and answers them as set.
        /// </summary>
        private static Dictionary<string, int> Apply(IProduct product, int memory, Dictionary<string, int> values)
        {
            IParameterList parameters = Parameters(product, memory);
            foreach (string id in values.Keys.Where(parameters.ContainsId).ToList())
            {
                IParameter parameter = parameters.GetById(id);
                parameter.Value = Math.Max(parameter.Min, Math.Min(parameter.Max, values[id]));
                values[id] = parameter.Value;
            }
            return values;
        }

        /// <summary>
        /// Calculates a memory of the fitting for both ears into the products, and answers the
        /// gains and the frequency response. This fitting is the one later writes put in the devices.
        /// </summary>
        public FittingCalculationListEntity FittingCalculation(Personalize_Info info, int memoryId)
        {
            Product(0);
            Listening_Info audiogram = new ComMethod().GetListening(info.CustomerID);
            int[] frequency = _productEntity.FreqPts;
            FittingCalculationListEntity result = new FittingCalculationListEntity { MemoryId = memoryId, Frequency = frequency };
            for (int ear = 0; ear < 2; ear++)
            {
                Dictionary<string, int> values = Apply(_products[ear], memoryId, Values(ear, info, audiogram, memoryId));
                Func<string, int[]> curve = name => Enumerable.Range(0, 8).Select(band => values[name + band]).ToArray();
                double[] response = new double[frequency.Length];
                _products[ear].CurrentMemory = memoryId;
                IGraph graph = _products[ear].Graphs.GetById(GraphId.kFrequencyResponseGraph).CreateGraph();
                graph.SetDomain(frequency.Length, frequency.Select(f => (double)f).ToArray());
                graph.CalculatePoints(response.Length, response);
                if (ear == 0)
                {
                    result.GLow_L = curve("GainLow");
                    result.GMid_L = curve("GainMid");
                    result.GHigh_L = curve("GainHigh");
                    result.MPO_L = curve("MPO");
                    result.Response_L = response;
                }
                else
                {
                    result.GLow_R = curve("GainLow");
                    result.GMid_R = curve("GainMid");
                    result.GHigh_R = curve("GainHigh");
                    result.MPO_R = curve("MPO");
                    result.Response_R = response;
                }
            }
            _fitting = info;
            return result;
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
        /// The client's stored fitting, as the service answers it.
        /// </summary>
        private Personalize_Info Record(string customerID)
        {
            ResultEntity result = new ApiServiceDelegate().GetPersonalize_Info(new Personalize_Info { CustomerID = customerID, ProductID = _productEntity.ProductID });
            if (result.code != 1)
            {
                throw new Exception(result.message);
            }
            return JsonConvert.DeserializeObject<Personalize_Info>(result.data);
        }

        /// <summary>
        /// Writes the memories, one after another, and follows their progress for
        /// GetDownloadSchedule.
        /// </summary>
        private void Write(IProduct product, IEnumerable<ParameterSpace> memories)
        {
            List<ParameterSpace> spaces = memories.ToList();
            int count = Parameters(product, 0).Count;
            _downloadDone = 0;
            _downloadTotal = spaces.Count * count;
            for (int i = 0; i < spaces.Count; i++)
            {
                SDLib.IAsyncResult write = product.BeginWriteParameters(spaces[i]);
                while (!write.IsFinished)
                {
                    _downloadDone = i * count + write.GetProgressValue() * count / write.ProgressMaximum;
                    Thread.Sleep(10);
                }
                write.GetResult();
            }
            _downloadDone = _downloadTotal;
        }

        /// <summary>
        /// Writes every memory of the fitting into the device's NVM.
        /// </summary>
        public void WriteParam(int communicationPort)
        {
            IProduct product = Device(communicationPort);
            Personalize_Info fitting = Fitting();
            Listening_Info audiogram = new ComMethod().GetListening(fitting.CustomerID);
            for (int memory = 0; memory < _definition.NumberOfMemories; memory++)
            {
                Apply(product, memory, Values(communicationPort, fitting, audiogram, memory));
            }
            Write(product, Enumerable.Range(0, _definition.NumberOfMemories).Cast<ParameterSpace>());
        }

        public void WriteParamAll()
        {
            if (!_connected.Any(c => c))
            {
                throw new Exception("No device is connected.");
            }
            for (int side = 0; side < 2; side++)
            {
                if (_connected[side])
                {
                    WriteParam(side);
                }
            }
        }

        /// <summary>
        /// Puts one memory of the fitting into the device's active memory to try it, without
        /// storing it.
        /// </summary>
        public void FastDownLoad(int communicationPort, int memory)
        {
            IProduct product = Device(communicationPort);
            Personalize_Info fitting = Fitting();
            Apply(product, memory, Values(communicationPort, fitting, new ComMethod().GetListening(fitting.CustomerID), memory));
            product.CurrentMemory = memory;
            Write(product, new[] { ParameterSpace.kActiveMemory });
        }

        /// <summary>
        /// The progress of the running or last write, in percent.
        /// </summary>
        public int GetDownloadSchedule()
        {
            return _downloadTotal == 0 ? 0 : _downloadDone * 100 / _downloadTotal;
        }

        /// <summary>
        /// Reads the device's memories back into the client's fitting: the fine tuning is what the
        /// device has beyond the half-gain rule and the volume (memory 0 for the curves).
        /// </summary>
        public void ReadDeviceData(int communicationPort, string customerID)
        {
            IProduct product = Device(communicationPort);
            Personalize_Info record = Record(customerID);
            Listening_Info audiogram = new ComMethod().GetListening(customerID);
            Personalize_Info plain = new Personalize_Info { FittingGlobal = new FittingGlobal(), FittingMode = new List<FittingMode>() };
            string side = communicationPort == 0 ? "_L" : "_R";
            for (int memory = 0; memory < _definition.NumberOfMemories && memory < record.FittingMode.Count; memory++)
            {
                product.ReadParameters((ParameterSpace)memory);
                IParameterList parameters = Parameters(product, memory);
                foreach (string name in ModeNames)
                {
                    typeof(FittingMode).GetProperty(name + side).SetValue(record.FittingMode[memory], parameters.GetById(name).Value);
                }
                if (memory > 0)
                {
                    continue;
                }
                typeof(FittingGlobal).GetProperty("SceneAI" + side).SetValue(record.FittingGlobal, parameters.GetById("SceneAI").Value);
                typeof(FittingGlobal).GetProperty("SpecialFlag" + side).SetValue(record.FittingGlobal, parameters.GetById("SpecialFlag").Value);
                Dictionary<string, int> untuned = Values(communicationPort, plain, audiogram, 0);
                int volume = parameters.GetById("Volume").Value;
                foreach (string[] curve in new[] { new[] { "GLow", "GainLow" }, new[] { "GMid", "GainMid" }, new[] { "GHigh", "GainHigh" }, new[] { "MPO", "MPO" } })
                {
                    int shift = curve[0] == "MPO" ? 0 : volume;
                    int[] tuning = Enumerable.Range(0, 8).Select(band => parameters.GetById(curve[1] + band).Value - untuned[curve[1] + band] - shift).ToArray();
                    typeof(FittingGlobal).GetProperty(curve[0] + side).SetValue(record.FittingGlobal, tuning);
                }
            }
            if (!new DALUtlity().UpdatePersonalize_Info(record))
            {
                throw new Exception("Fail to edit fitting data.");
            }
        }

        /// <summary>
        /// Compares each memory of the device with the fitting stored for the client of the last
        /// calculation; the message lists the differences and is empty when they agree.
        /// </summary>
        public bool ValidationDeviceData(int communicationPort, ref string message)
        {
            IProduct product = Device(communicationPort);
            string customerID = Fitting().CustomerID;
            Personalize_Info record = Record(customerID);
            Listening_Info audiogram = new ComMethod().GetListening(customerID);
            List<string> differences = new List<string>();
            for (int memory = 0; memory < _definition.NumberOfMemories; memory++)
            {
                Dictionary<string, int> expected = Values(communicationPort, record, audiogram, memory);
                product.ReadParameters((ParameterSpace)memory);
                IParameterList parameters = Parameters(product, memory);
                foreach (IParameter parameter in parameters.Cast<IParameter>().Where(p => expected.ContainsKey(p.Id)))
                {
                    int wanted = Math.Max(parameter.Min, Math.Min(parameter.Max, expected[parameter.Id]));
                    if (parameter.Value != wanted)
                    {
                        differences.Add(string.Format("Memory {0} {1}: device {2}, record {3}", memory + 1, parameter.Id, parameter.Value, wanted));
                    }
                }
            }
            message = string.Join("; ", differences);
            return differences.Count == 0;
        }
        #endregion

        #region Tests
        public void StartTestListening()
        {
            if (!_connected.Any(c => c))
            {
                throw new Exception("No device is connected.");
            }
            _manufacturing = _productManager.GetManufacturing();
        }

        public void OnPlay(int communicationPort, int frequency, int amplitude)
        {
            IProduct product = Device(communicationPort);
            if (_manufacturing == null)
            {
                throw new Exception("Please start the audiometry first.");
            }
            _manufacturing.SetProduct(product);
            _manufacturing.GenerateTone(frequency, amplitude);
        }

        public void EndTestListening()
        {
            for (int side = 0; side < 2 && _manufacturing != null; side++)
            {
                if (_connected[side])
                {
                    _manufacturing.SetProduct(_products[side]);
                    _manufacturing.StopTone();
                }
            }
            _manufacturing = null;
        }

        /// <summary>
        /// Mutes the device's normal output for the feedback measurement.
        /// </summary>
        public void InitFeedback(int communicationPort)
        {
            Device(communicationPort).MuteDevice(true);
        }

        /// <summary>
        /// Measures the feedback path, keeps it as the client's feedback of that ear at the
        /// product's frequencies, and answers those eight values.
        /// </summary>
        public string StartFeedback(int communicationPort, string customerID)
        {
            IProduct product = Device(communicationPort);
            product.BeginRunChirpTool().GetResult();
            List<IFreqPoint> points = product.ChirpToolFrequencyResponse.Cast<IFreqPoint>().ToList();
            double[] values = _productEntity.FreqPts.Select(f => points.OrderBy(p => Math.Abs(Math.Log(p.Frequency / f))).First().Magnitude).ToArray();
            new DALUtlity().UpdateFeedBack_Info(customerID, communicationPort == 0 ? "L" : "R", 0, values);
            return JsonConvert.SerializeObject(values);
        }

        public void EndFeedback(int communicationPort)
        {
            Device(communicationPort).MuteDevice(false);
        }
        #endregion
    }
}
