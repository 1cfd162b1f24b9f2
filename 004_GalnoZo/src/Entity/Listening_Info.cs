/*
 * Ties one client's HearingData and in-situ Audiometry together under the client's id.
 */
namespace GalnoZo.Entity
{
    /// <summary>
    /// A client's audiogram.
    /// </summary>
    public class Listening_Info
    {
        public string CustomerID { get; set; }

        public HearingData HearingData { get; set; }

        public Audiometry Audiometry { get; set; }
    }
}
