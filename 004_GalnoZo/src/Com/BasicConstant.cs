using GalnoZo.Entity;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace GalnoZo.Com
{
    /// <summary>
    /// What the service knows from its settings and resource folder.
    /// </summary>
    public static class BasicConstant
    {
        /// <summary>
        /// The data folder, ending with a separator: the database and the Temp folder live here.
        /// </summary>
        public static string DB_File = string.Empty;

        /// <summary>
        /// The resource folder, ending with a separator: products' pictures ("_" + ID + ".png")
        /// and libraries ("_" + ID + ".library") are named from it.
        /// </summary>
        public static string SourcePath = string.Empty;

        public static List<ProductEntity> productList = new List<ProductEntity>();

        public static List<ProductNewInfoEntity> productNewList = new List<ProductNewInfoEntity>();

        /// <summary>
        /// The password of each encrypted product picture, by icon name.
        /// </summary>
        public static Dictionary<string, string> dicKey = new Dictionary<string, string>();

        /// <summary>
        /// The Bluetooth name (lower case) the earbuds of each product model announce.
        /// </summary>
        public static Dictionary<int, string> dicModelBluetooth = new Dictionary<int, string>();

        /// <summary>
        /// Reads the product lists of both services and the models' Bluetooth names from the
        /// resource folder.
        /// </summary>
        public static void LoadProducts()
        {
            productList = Read<List<ProductEntity>>("ProductList.json") ?? new List<ProductEntity>();
            productNewList = Read<List<ProductNewInfoEntity>>("ProductNewList.json") ?? new List<ProductNewInfoEntity>();
            dicModelBluetooth = Read<Dictionary<int, string>>("ModelBluetooth.json") ?? new Dictionary<int, string>();
        }

        private static T Read<T>(string fileName) where T : class
        {
            string file = SourcePath + fileName;
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : null;
        }
    }
}
