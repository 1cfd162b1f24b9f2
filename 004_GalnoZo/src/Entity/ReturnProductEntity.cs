using System.Collections.Generic;
namespace GalnoZo.Entity
{
    /// <summary>
    /// A product as the product list answers it (and the product asked for by LoadProduct and
    /// GetPicture).
    /// </summary>
    public class ReturnProductEntity
    {
        public string ProductID { get; set; }

        public string ProductName { get; set; }

        public string ProductIcon { get; set; }

        public int BinauralOnly { get; set; }

        public int IsDemoType { get; set; }

        public List<DemoEmulation> DemoEmulation_List { get; set; }
    }
}
