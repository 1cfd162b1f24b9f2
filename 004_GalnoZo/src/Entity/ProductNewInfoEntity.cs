using System.Collections.Generic;
namespace GalnoZo.Entity
{
    /// <summary>
    /// A product of the new service, as the product list gives it. A demo product (IsDemoType 1)
    /// lists in DemoEmulation_List the products it can stand for.
    /// </summary>
    public class ProductNewInfoEntity
    {
        public int UID { get; set; }

        public string ProductName { get; set; }

        public string ProductPicture { get; set; }

        public int BinauralOnly { get; set; }

        public int IsDemoType { get; set; }

        public int[] DemoEmulation_List { get; set; }

        public int FreqNum { get; set; }

        public int[] FreqPts { get; set; }

        public int DevType { get; set; }

        public int AudiometerMin { get; set; }

        public int AudiometerMax { get; set; }

        public string[] ModeName { get; set; }

        public int MicDirection_Allow { get; set; }

        public int SceneAI_Allow { get; set; }

        public int SpecialFlag_Allow { get; set; }

        public int ImpulseSuppress_Allow { get; set; }

        public string[] MicDirection_List { get; set; }

        public List<Formula> Formula_List { get; set; }

        public int Formula_Default { get; set; }

        public int SceneAI_Default { get; set; }

        public int SpecialFlag_Default { get; set; }

        public int ImpulseSuppress_Default { get; set; }

        public int[] MicDirection_Default { get; set; }
    }
}
