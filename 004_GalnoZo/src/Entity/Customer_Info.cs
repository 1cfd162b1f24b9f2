/*
 * Holds one client's record as plain strings, dates and times included, with no parsing or checks
 * in this type.
 */
namespace GalnoZo.Entity
{
    /// <summary>
    /// A client.
    /// </summary>
    public class Customer_Info
    {
        public string ID { get; set; }

        /// <summary>
        /// SelectParm's key word is matched against this and Phone.
        /// </summary>
        public string Name { get; set; }

        public string Gender { get; set; }

        public string Birthday { get; set; }

        public string Phone { get; set; }

        public string Cantact { get; set; }

        public string Address { get; set; }

        public string Notes { get; set; }

        public string Time { get; set; }

        public string CreateTime { get; set; }
    }
}
