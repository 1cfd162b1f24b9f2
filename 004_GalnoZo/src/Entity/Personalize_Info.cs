/*
 * Groups a client's fitting for a product: FittingGlobal for the settings shared by every memory,
 * one FittingMode per memory, and FeedBack.
 */
using System.Collections.Generic;
namespace GalnoZo.Entity
{
    /// <summary>
    /// A client's fitting for one product.
    /// </summary>
    public class Personalize_Info
    {
        public string CustomerID { get; set; }

        public string ProductID { get; set; }

        public string TryOutUID { get; set; }

        public FittingGlobal FittingGlobal { get; set; }

        public List<FittingMode> FittingMode { get; set; }

        public FeedBack FeedBack { get; set; }
    }
}
