using System.Collections.Generic;
namespace GalnoZo.Entity
{
    /// <summary>
    /// A product of the old service, as the product list gives it: its audiometric range, memories,
    /// options, formulas, and the library id and four unlock keys of its devices.
    /// </summary>
    public class ProductEntity
    {
        public string ProductID { get; set; }

        public string ProductName { get; set; }

        public string LibraryID { get; set; }

        public string KeyDevInt0 { get; set; }

        public string KeyDevInt1 { get; set; }

        public string KeyDevInt2 { get; set; }

        public string KeyDevInt3 { get; set; }

        public int FreqNum { get; set; }

        public int[] FreqPts { get; set; }

        public int DevType { get; set; }

        public int AudiometerMin { get; set; }

        public int AudiometerMax { get; set; }

        public int ModeNum { get; set; }

        public string[] ModeName { get; set; }

        public int Allow_MicDirection { get; set; }

        public int Allow_SceneAI { get; set; }

        public int Allow_SpecialFlag { get; set; }

        public int MicDirectionNum { get; set; }

        public string[] MicDirectionName { get; set; }

        public int SceneAI_Default { get; set; }

        public int[] MicDirection_Default { get; set; }

        public List<Formula> Formula_List { get; set; }

        public int Formula_Default { get; set; }
    }
}
