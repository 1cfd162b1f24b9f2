using GalnoZo.Business;
using GalnoZo.Com;
using GalnoZo.DAL;
using GalnoZo.Properties;
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;

namespace GalnoZo
{
    /// <summary>
    /// The service host: both services on 127.0.0.1 at the port of the settings, the old one
    /// under /ApiService/ and the new one under /ApiServiceNew/, until CloseService or Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            WebServiceHost[] hosts = Start(Settings.Default.DataFolder, Settings.Default.ResourceFolder, Settings.Default.Port);
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            foreach (WebServiceHost host in hosts)
            {
                host.Close();
            }
            return 0;
        }

        /// <summary>
        /// Makes the database and the export template when they are missing, loads the products
        /// and opens both services.
        /// </summary>
        public static WebServiceHost[] Start(string dataFolder, string resourceFolder, int port)
        {
            BasicConstant.DB_File = Folder(dataFolder);
            BasicConstant.SourcePath = Folder(resourceFolder);
            DALUtlity.CreateDatabase(BasicConstant.DB_File + "IxreViaSQL.DB");
            DALUtlity.CreateDatabase(AppDomain.CurrentDomain.BaseDirectory + "Localization/Temp_IxreViaSQL.DB");
            BasicConstant.LoadProducts();

            string root = "http://127.0.0.1:" + port + "/";
            WebServiceHost[] hosts =
            {
                Host(typeof(ApiServiceDelegate), typeof(IApiServiceDelegate), root + "ApiService/"),
                Host(typeof(ApiServiceNewDelegate), typeof(IApiServiceNewDelegate), root + "ApiServiceNew/")
            };
            string listening = string.Format("Listening on {0}ApiService/ and {0}ApiServiceNew/ (data in {1})", root, BasicConstant.DB_File);
            Loger.instance.Value.Info(listening);
            Console.WriteLine(listening);
            return hosts;
        }

        private static WebServiceHost Host(Type service, Type contract, string address)
        {
            WebServiceHost host = new WebServiceHost(service, new Uri(address));
            host.AddServiceEndpoint(contract, new WebHttpBinding(), string.Empty);
            host.Open();
            return host;
        }

        /// <summary>
        /// The folder's full path with a separator at its end; a relative one is taken from the
        /// program's folder.
        /// </summary>
        private static string Folder(string folder)
        {
            string path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder));
            Directory.CreateDirectory(path);
            return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
