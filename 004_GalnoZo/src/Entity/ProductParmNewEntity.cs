/*
 * Mirrors ProductNewInfoEntity without its name, picture, binaural and demo members; unlike
 * ProductParmEntity it has no ModeNum or MicDirectionNum, and it adds ImpulseSuppress and
 * SpecialFlag defaults.
 */
using System.Collections.Generic;
namespace GalnoZo.Entity
{
    /// <summary>
    /// The parameters of a new-service product that the front end shows.
    /// </summary>
    public class ProductParmNewEntity
    {
        /// <summary>
        /// A string here, while ProductNewInfoEntity identifies the product by an int UID.
        /// </summary>
        public string ProductID { get; set; }

        public int FreqNum { get; set; }

        public int[] FreqPts { get; set; }

        public int DevType { get; set; }

        public int AudiometerMin { get; set; }

        public int AudiometerMax { get; set; }

        public string[] ModeName { get; set; }

        /// <summary>
        /// Named like ProductParmEntity's; ProductNewInfoEntity calls these MicDirection_Allow,
        /// SceneAI_Allow and SpecialFlag_Allow.
        /// </summary>
        public int Allow_MicDirection { get; set; }

        public int Allow_SceneAI { get; set; }

        public int Allow_SpecialFlag { get; set; }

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
