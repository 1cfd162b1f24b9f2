using System.Configuration;

namespace GalnoZo.Properties
{
    /// <summary>
    /// The service's settings, from app.config: the port both services listen on (127.0.0.1), the
    /// data folder (database, Temp) and the resource folder (products, pictures, libraries).
    /// Relative folders are taken from the program's folder.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("8733")]
        public int Port
        {
            get { return (int)this["Port"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Data")]
        public string DataFolder
        {
            get { return (string)this["DataFolder"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Resource")]
        public string ResourceFolder
        {
            get { return (string)this["ResourceFolder"]; }
        }
    }
}
