using System.Collections.Generic;
namespace GalnoZo.Entity
{
    /// <summary>
    /// A file to import, export or check, with the clients to export and the MD5 to check against.
    /// </summary>
    public class FileEntity
    {
        public string FilePath { get; set; }

        public List<Customer_Info> Customer_Info { get; set; }

        public string ValidateCode { get; set; }
    }
}
