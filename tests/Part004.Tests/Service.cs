using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using GalnoZo;
using GalnoZo.Com;
using GalnoZo.Entity;
using Newtonsoft.Json;

namespace Part004.Tests
{
    /// <summary>
    /// The service as the host starts it, on its own data folder and port, called over HTTP as
    /// the front end calls it.
    /// </summary>
    static class Service
    {
        public const string Old = "ApiService";
        public const string New = "ApiServiceNew";
        public const int Port = 18733;

        public static readonly string Folder = typeof(Service).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServiceFolder").Value;
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "galnozo-" + Guid.NewGuid());

        /// <summary>
        /// The service runs in an application domain of its own, whose base folder ends with a
        /// separator as a program's does (the test runner's does not).
        /// </summary>
        public static readonly Lazy<Host> Started = new Lazy<Host>(() =>
        {
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/",
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("GalnoZo", null, setup);
            Host host = (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
            host.Start(DataFolder, Port);
            return host;
        });

        public static ResultEntity Post(string service, string operation, object body)
        {
            return Send(service, operation, body as string ?? JsonConvert.SerializeObject(body));
        }

        public static ResultEntity Get(string service, string operation)
        {
            return Send(service, operation, null);
        }

        public static string GetText(string service, string operationAndQuery)
        {
            Host ready = Started.Value;
            using (WebClient client = new WebClient())
            {
                return client.DownloadString("http://127.0.0.1:" + Port + "/" + service + "/" + operationAndQuery);
            }
        }

        static ResultEntity Send(string service, string operation, string json)
        {
            Host ready = Started.Value;
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string url = "http://127.0.0.1:" + Port + "/" + service + "/" + operation;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string answer = json == null ? client.DownloadString(url) : client.UploadString(url, json);
                return JsonConvert.DeserializeObject<ResultEntity>(answer);
            }
        }

        public static T Data<T>(this ResultEntity result)
        {
            return JsonConvert.DeserializeObject<T>(result.data);
        }

        public static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    /// <summary>
    /// The service's side of the tests, in its own application domain.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public void Start(string dataFolder, int port)
        {
            Program.Start(dataFolder, AppDomain.CurrentDomain.BaseDirectory + "Resource", port);
        }

        public int ProductModel
        {
            get { return ProductManagerNew.Instance._ProductModel; }
            set { ProductManagerNew.Instance._ProductModel = value; }
        }

        public bool DockingManagerLoaded
        {
            get { return ComputeDockingManager.instance != null; }
        }

        public bool UsbRemoved
        {
            set { ProductManagerNew.Instance._usbRemove = value; }
        }

        /// <summary>
        /// Sets what the simulated earbuds do wrong next.
        /// </summary>
        public void Simulate(bool silent, bool frameOutOfOrder, bool wrongFunction, bool firstFrameOnly = false)
        {
            GalnoZo.MemoryModules.DongleSimulation.FirstFrameOnly = firstFrameOnly;
            GalnoZo.MemoryModules.DongleSimulation.Silent = silent;
            GalnoZo.MemoryModules.DongleSimulation.FrameOutOfOrder = frameOutOfOrder;
            GalnoZo.MemoryModules.DongleSimulation.WrongFunction = wrongFunction;
        }

        /// <summary>
        /// Adds a product of the old service for the devices' library (4660) with other keys,
        /// with a library file when given one to copy.
        /// </summary>
        public void AddProduct(string productID, string copyLibraryOf, string key)
        {
            BasicConstant.productList.Add(new ProductEntity { ProductID = productID, LibraryID = "4660", KeyDevInt0 = key, KeyDevInt1 = key, KeyDevInt2 = key, KeyDevInt3 = key, FreqPts = BasicConstant.productList[0].FreqPts });
            if (copyLibraryOf != null)
            {
                System.IO.File.Copy(BasicConstant.SourcePath + "_" + copyLibraryOf + ".library", BasicConstant.SourcePath + "_" + productID + ".library", true);
            }
        }

        /// <summary>
        /// Writes the left device through the old service while its progress is read as the
        /// front end reads it; answers the progress values seen, the last after the write.
        /// </summary>
        public int[] WriteLeftWithProgress(bool newService)
        {
            Func<ResultEntity> write = () => newService ? new GalnoZo.Business.ApiServiceNewDelegate().WriteParm(new ConnectEntity { CommunicationPort = 0 }) : new GalnoZo.Business.ApiServiceDelegate().WriteParm(new ConnectEntity { CommunicationPort = 0 });
            Func<ResultEntity> schedule = () => newService ? new GalnoZo.Business.ApiServiceNewDelegate().GetDownloadSchedule() : new GalnoZo.Business.ApiServiceDelegate().GetDownloadSchedule();
            List<int> seen = new List<int>();
            System.Threading.Tasks.Task<ResultEntity> writing = System.Threading.Tasks.Task.Run(write);
            while (!writing.IsCompleted)
            {
                seen.Add(int.Parse(schedule().data));
                System.Threading.Thread.Sleep(5);
            }
            if (writing.Result.data != "1")
            {
                throw new Exception(writing.Result.message);
            }
            seen.Add(int.Parse(schedule().data));
            return seen.ToArray();
        }
    }
}
