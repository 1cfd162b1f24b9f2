// Stand-in for the device vendor's library (see Devices.cs): the library file, its products and
// their memories of parameters, the frequency response graph and the feedback (chirp) measurement.
// Its .library file is this stand-in's own plain format, one "key = value" a line:
//   LibraryId = 4660
//   Description = Sample library
//   Product = <id>; <description>; <number of memories>
//   Parameter = <id>; <name>; <min>; <max>; <default>
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SDLib
{
    internal class SimLibrary : SimObject, ILibrary
    {
        private readonly List<SimProductDefinition> products = new List<SimProductDefinition>();

        public int LibraryId { get; private set; }
        public string Description { get; private set; }
        public IProductDefinitionList Products { get { return new SimList<IProductDefinition>(products); } }
        public bool HasKey { get { return false; } }

        public static SimLibrary Load(string path)
        {
            SimLibrary library = new SimLibrary();
            List<SimParameterSpec> parameters = new List<SimParameterSpec>();
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                int equals = line.IndexOf('=');
                string key = line.Substring(0, equals).Trim();
                string[] values = line.Substring(equals + 1).Split(';').Select(v => v.Trim()).ToArray();
                switch (key)
                {
                    case "LibraryId":
                        library.LibraryId = int.Parse(values[0]);
                        break;
                    case "Description":
                        library.Description = values[0];
                        break;
                    case "Product":
                        library.products.Add(new SimProductDefinition(library, int.Parse(values[0]), values[1], int.Parse(values[2]), parameters));
                        break;
                    case "Parameter":
                        parameters.Add(new SimParameterSpec { Id = values[0], Name = values[1], Min = int.Parse(values[2]), Max = int.Parse(values[3]), Default = int.Parse(values[4]) });
                        break;
                    default:
                        throw new InvalidDataException("Unknown line in library file: " + line);
                }
            }
            Console.WriteLine("Device library: loaded {0} ({1} products, {2} parameters)", library.Description, library.products.Count, parameters.Count);
            return library;
        }

        /// <summary>
        /// These members only throw NotSupportedException in this stub, unlike the vendor library,
        /// which implements them.
        /// </summary>
        public ITransducerModelList TransducerModels { get { throw Sim.No(); } }
        public string PlatformName { get { throw Sim.No(); } }
        public void UnlockLibrary(string key) { throw Sim.No(); }
    }

    /// <summary>
    /// The lists of the library: enumerable, counted, and by id where they have ids.
    /// </summary>
    internal class SimList<T> : SimObject, IProductDefinitionList, IParameterMemoryList, IParameterList, IChirpToolResultList, IGraphDefinitionList
    {
        private readonly List<T> items;

        public SimList(IEnumerable<T> items)
        {
            this.items = items.ToList();
        }

        public int Count { get { return items.Count; } }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IProductDefinition IProductDefinitionList.GetById(int id) { return items.Cast<IProductDefinition>().FirstOrDefault(p => p.ProductId == id); }
        bool IProductDefinitionList.ContainsId(int id) { return items.Cast<IProductDefinition>().Any(p => p.ProductId == id); }
        IParameter IParameterList.GetById(string id) { return items.Cast<IParameter>().FirstOrDefault(p => p.Id == id); }
        bool IParameterList.ContainsId(string id) { return items.Cast<IParameter>().Any(p => p.Id == id); }
        IGraphDefinition IGraphDefinitionList.GetById(GraphId id) { return items.Cast<IGraphDefinition>().FirstOrDefault(g => g.Id == id); }
        bool IGraphDefinitionList.ContainsId(GraphId id) { return items.Cast<IGraphDefinition>().Any(g => g.Id == id); }
    }

    internal class SimParameterSpec
    {
        public string Id;
        public string Name;
        public int Min;
        public int Max;
        public int Default;
    }

    internal class SimProductDefinition : SimObject, IProductDefinition
    {
        private readonly SimLibrary library;
        public readonly List<SimParameterSpec> Parameters;

        public SimProductDefinition(SimLibrary library, int productId, string description, int memories, List<SimParameterSpec> parameters)
        {
            this.library = library;
            ProductId = productId;
            Description = description;
            NumberOfMemories = memories;
            Parameters = parameters;
        }

        public int LibraryId { get { return library.LibraryId; } }
        public int ProductId { get; private set; }
        public string Description { get; private set; }
        public int NumberOfMemories { get; private set; }

        public IProduct CreateProduct()
        {
            return new SimProduct(this);
        }

        public int ManufacturerDataAreaLength { get { throw Sim.No(); } }
        public bool HasUpdate { get { throw Sim.No(); } }
        public string UpdateFirmwareId { get { throw Sim.No(); } }
        public string UpdateFirmwareVersion { get { throw Sim.No(); } }
        public string UpdateRadioApplicationVersion { get { throw Sim.No(); } }
        public DeviceCompatibility GetDeviceCompatibility(ICommunicationAdaptor adaptor) { throw Sim.No(); }
        public string UpdateDevice(ICommunicationAdaptor adaptor) { throw Sim.No(); }
        public IAsyncResult BeginUpdateDevice(ICommunicationAdaptor adaptor) { throw Sim.No(); }
        public string EndUpdateDevice(IAsyncResult async) { throw Sim.No(); }
        public string UpdateMFiInfoOnDevice(string path, int index, ICommunicationAdaptor adaptor) { throw Sim.No(); }
        public IAsyncResult BeginUpdateMFiInfoOnDevice(string path, int index, ICommunicationAdaptor adaptor) { throw Sim.No(); }
    }

    internal class SimParameter : SimObject, IParameter
    {
        private readonly SimParameterSpec spec;
        private int value;

        public SimParameter(SimParameterSpec spec)
        {
            this.spec = spec;
            value = spec.Default;
        }

        public string Id { get { return spec.Id; } }
        public string Name { get { return spec.Name; } }
        public ParameterType Type { get { return ParameterType.kInteger; } }
        public int Min { get { return spec.Min; } }
        public int Max { get { return spec.Max; } }
        public int DefaultValue { get { return spec.Default; } }

        public int Value
        {
            get { return value; }
            set
            {
                if (!IsValidIntValue(value))
                {
                    throw new ArgumentOutOfRangeException(Id, value, "Outside " + Min + ".." + Max);
                }
                this.value = value;
            }
        }

        public bool IsValidIntValue(int value)
        {
            return value >= Min && value <= Max;
        }

        public bool IsConstant { get { return false; } }
        public double DoubleValue { get { throw Sim.No(); } set { throw Sim.No(); } }
        public double DoubleMin { get { throw Sim.No(); } }
        public double DoubleMax { get { throw Sim.No(); } }
        public double DoubleDefaultValue { get { throw Sim.No(); } }
        public bool BooleanValue { get { throw Sim.No(); } set { throw Sim.No(); } }
        public bool BooleanDefaultValue { get { throw Sim.No(); } }
        public IIndexedList ListValues { get { throw Sim.No(); } }
        public IIndexedTextList TextListValues { get { throw Sim.No(); } }
        public string Units { get { throw Sim.No(); } }
        public string Description { get { throw Sim.No(); } }
        public string ShortModuleName { get { throw Sim.No(); } }
        public string LongModuleName { get { throw Sim.No(); } }
        public bool IsValidDoubleValue(double value) { throw Sim.No(); }
        public bool IsValidBooleanValue(bool value) { throw Sim.No(); }
    }

    internal class SimMemory : SimObject, IParameterMemory
    {
        public readonly List<SimParameter> Values;

        public SimMemory(IEnumerable<SimParameterSpec> specs)
        {
            Values = specs.Select(s => new SimParameter(s)).ToList();
        }

        public IParameterList Parameters { get { return new SimList<IParameter>(Values); } }
    }

    internal class SimFreqPoint : SimObject, IFreqPoint
    {
        public double Frequency { get; set; }
        public double Magnitude { get; set; }
        public double Phase { get; set; }
    }

    /// <summary>
    /// A hearing aid product made from a definition; bound to a device by InitializeDevice.
    /// </summary>
    internal class SimProduct : SimObject, IProduct, IGraphDefinition, IGraph
    {
        /// <summary>
        /// The centre frequency of each band; a parameter whose id ends in the band's index
        /// (GainMid0 ... GainMid7) acts on that band.
        /// </summary>
        private static readonly double[] Bands = { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 };

        private readonly SimProductDefinition definition;
        private readonly List<SimMemory> memories;
        private SimDevice device;
        private double[] domain = new double[0];
        private List<SimFreqPoint> chirp = new List<SimFreqPoint>();

        public SimProduct(SimProductDefinition definition)
        {
            this.definition = definition;
            memories = Enumerable.Range(0, definition.NumberOfMemories).Select(i => new SimMemory(definition.Parameters)).ToList();
        }

        public SimDevice Device
        {
            get
            {
                if (device == null)
                {
                    throw new InvalidOperationException("The product is not bound to a device.");
                }
                return device;
            }
        }

        public IProductDefinition Definition { get { return definition; } }
        public IParameterMemoryList Memories { get { return new SimList<IParameterMemory>(memories); } }
        public int CurrentMemory { get; set; }
        public IGraphDefinitionList Graphs { get { return new SimList<IGraphDefinition>(new[] { this }); } }
        public IChirpToolResultList ChirpToolFrequencyResponse { get { return new SimList<IFreqPoint>(chirp); } }
        public ChirpToolStatusType ChirpToolStatus { get; private set; }

        public bool InitializeDevice(ICommunicationAdaptor adaptor)
        {
            SimDevice bound = ((SimAdaptor)adaptor).Device;
            if (bound.Locked)
            {
                throw new InvalidOperationException("The parameters of the device are locked.");
            }
            if (bound.LibraryId != definition.LibraryId || bound.ProductId != definition.ProductId)
            {
                throw new InvalidOperationException("The device is not a " + definition.Description + ".");
            }
            device = bound;
            device.Say("initialized as {0}", definition.Description);
            return true;
        }

        public void CloseDevice()
        {
            device = null;
        }

        private SimMemory MemoryOf(ParameterSpace space)
        {
            return memories[space == ParameterSpace.kActiveMemory ? CurrentMemory : (int)space];
        }

        public void ReadParameters(ParameterSpace memory)
        {
            Dictionary<string, int> stored = Device.Space((int)memory);
            foreach (SimParameter parameter in MemoryOf(memory).Values)
            {
                int value;
                parameter.Value = stored.TryGetValue(parameter.Id, out value) ? value : parameter.DefaultValue;
            }
            Device.Say("read memory {0}", memory);
        }

        public void WriteParameters(ParameterSpace memory)
        {
            BeginWriteParameters(memory).GetResult();
        }

        /// <summary>
        /// Writes one parameter every two milliseconds, so the progress can be followed.
        /// </summary>
        public IAsyncResult BeginWriteParameters(ParameterSpace memory)
        {
            SimDevice target = Device;
            List<KeyValuePair<string, int>> values = MemoryOf(memory).Values.Select(p => new KeyValuePair<string, int>(p.Id, p.Value)).ToList();
            return new SimAsyncResult(values.Count, step =>
            {
                Dictionary<string, int> stored = target.Space((int)memory);
                foreach (KeyValuePair<string, int> value in values)
                {
                    System.Threading.Thread.Sleep(2);
                    stored[value.Key] = value.Value;
                    step();
                }
                target.Say("wrote memory {0} ({1} parameters)", memory, values.Count);
            });
        }

        public void MuteDevice(bool enable)
        {
            Device.Muted = enable;
            Device.Say(enable ? "muted" : "unmuted");
        }

        /// <summary>
        /// The response of the band gains (GainMid) of the current memory, between bands
        /// interpolated on a log frequency scale.
        /// </summary>
        private double Response(List<SimParameter> values, double frequency)
        {
            double[] gains = Enumerable.Range(0, Bands.Length).Select(i => (double)(values.FirstOrDefault(p => p.Id == "GainMid" + i)?.Value ?? 0)).ToArray();
            double x = Math.Log(Math.Max(Bands[0], Math.Min(Bands[Bands.Length - 1], frequency)));
            int band = 0;
            while (band < Bands.Length - 2 && x > Math.Log(Bands[band + 1]))
            {
                band++;
            }
            double t = (x - Math.Log(Bands[band])) / (Math.Log(Bands[band + 1]) - Math.Log(Bands[band]));
            return gains[band] + t * (gains[band + 1] - gains[band]);
        }

        /// <summary>
        /// Measures the feedback path: the leak of the earpiece grows with frequency and with the
        /// gain in the device's current memory.
        /// </summary>
        public IAsyncResult BeginRunChirpTool()
        {
            SimDevice target = Device;
            SimMemory measured = new SimMemory(definition.Parameters);
            Dictionary<string, int> stored = target.Space(CurrentMemory);
            foreach (SimParameter parameter in measured.Values.Where(p => stored.ContainsKey(p.Id)))
            {
                parameter.Value = stored[parameter.Id];
            }
            return new SimAsyncResult(1, step =>
            {
                chirp = Enumerable.Range(0, 16).Select(i => 250 * Math.Pow(2, i / 3.0)).Select(f => new SimFreqPoint
                {
                    Frequency = f,
                    Magnitude = Math.Round(-80 + 12 * Math.Log(f / 250, 2) + 0.5 * Response(measured.Values, f), 1)
                }).ToList();
                ChirpToolStatus = ChirpToolStatusType.kChirpOK;
                step();
                target.Say("feedback path measured ({0} points)", chirp.Count);
            });
        }

        GraphId IGraphDefinition.Id { get { return GraphId.kFrequencyResponseGraph; } }
        GraphId IGraph.Id { get { return GraphId.kFrequencyResponseGraph; } }

        public IGraph CreateGraph()
        {
            return this;
        }

        public void SetDomain(int length, double[] data)
        {
            domain = data.Take(length).ToArray();
        }

        public void CalculatePoints(int length, double[] data)
        {
            for (int i = 0; i < length && i < domain.Length; i++)
            {
                data[i] = Response(memories[CurrentMemory].Values, domain[i]);
            }
        }

        public IParameterList GraphSettings { get { throw Sim.No(); } }
        public IParameterMemory SystemMemory { get { throw Sim.No(); } }
        public InputSignalType InputSignal { get { throw Sim.No(); } set { throw Sim.No(); } }
        public ILiveDisplayList LiveDisplays { get { throw Sim.No(); } }
        public IChirpToolResultList ChirpToolImpulseResponse { get { throw Sim.No(); } }
        public int SampleRate { get { throw Sim.No(); } }
        public bool Muted { get { throw Sim.No(); } }
        public bool Rebooted { get { throw Sim.No(); } }
        public int Ear { get { throw Sim.No(); } }
        public double BatteryAverageVoltage { get { throw Sim.No(); } }
        public string DeviceMACAddress { get { throw Sim.No(); } }
        public double RMSLevel { get { throw Sim.No(); } }
        public bool ClippingIndicator { get { throw Sim.No(); } }
        public IAsyncResult BeginInitializeDevice(ICommunicationAdaptor adaptor) { throw Sim.No(); }
        public bool EndInitializeDevice(IAsyncResult async) { throw Sim.No(); }
        public IAsyncResult BeginCloseDevice() { throw Sim.No(); }
        public void ConfigureDevice() { throw Sim.No(); }
        public IAsyncResult BeginConfigureDevice() { throw Sim.No(); }
        public IAsyncResult BeginReadParameters(ParameterSpace memory) { throw Sim.No(); }
        public void ReadManufacturerData(int offset, int length, byte[] data) { throw Sim.No(); }
        public IAsyncResult BeginReadManufacturerData(int offset, int length) { throw Sim.No(); }
        public void EndReadManufacturerData(IAsyncResult async, int length, byte[] data) { throw Sim.No(); }
        public void WriteManufacturerData(int offset, int length, byte[] data) { throw Sim.No(); }
        public IAsyncResult BeginWriteManufacturerData(int offset, int length, byte[] data) { throw Sim.No(); }
        public void SetTransducerModelData(TransducerPort port, TransducerModelType type, int length, double[] freq, double[] data) { throw Sim.No(); }
        public void SetTransducerModel(TransducerPort port, ITransducerModel model) { throw Sim.No(); }
        public IAsyncResult BeginMuteDevice(bool enable) { throw Sim.No(); }
        public void ResetDevice() { throw Sim.No(); }
        public IAsyncResult BeginResetDevice() { throw Sim.No(); }
        public void RefreshParameters() { throw Sim.No(); }
        public ITransducerModel GetDefaultTransducerModel(TransducerPort port) { throw Sim.No(); }
        public string GenerateLog(LogType type) { throw Sim.No(); }
        public IAsyncResult BeginGenerateLog(LogType type) { throw Sim.No(); }
        public string EndGenerateLog(IAsyncResult async) { throw Sim.No(); }
        public int ReadArdId() { throw Sim.No(); }
        public void WriteVoiceAlert(int length, byte[] data) { throw Sim.No(); }
        public int ReadVoiceAlertsUsedMemory() { throw Sim.No(); }
        public int ReadVoiceAlertsTotalMemory() { throw Sim.No(); }
        public void ReadVoiceAlertHashes(int length, byte[] data) { throw Sim.No(); }
        public void ResetDataLog(LogType type) { throw Sim.No(); }
        public IAsyncResult BeginWriteVoiceAlert(int length, byte[] data) { throw Sim.No(); }
        public IAsyncResult BeginReadVoiceAlertHashes(int length) { throw Sim.No(); }
        public IAsyncResult BeginReadVoiceAlertsUsedMemory() { throw Sim.No(); }
        public IAsyncResult BeginReadVoiceAlertsTotalMemory() { throw Sim.No(); }
        public int EndReadVoiceAlertsTotalMemory(IAsyncResult async) { throw Sim.No(); }
        public int EndReadVoiceAlertsUsedMemory(IAsyncResult async) { throw Sim.No(); }
        public void EndReadVoiceAlertHashes(IAsyncResult async, int length, byte[] data) { throw Sim.No(); }
        public int GetAlertsCount() { throw Sim.No(); }
        public void PlayAcousticIndicator(string eventArg) { throw Sim.No(); }
        public ITransducerModel GetTransducerModel(TransducerPort port) { throw Sim.No(); }
        public void EnableAirplaneMode() { throw Sim.No(); }
    }
}
