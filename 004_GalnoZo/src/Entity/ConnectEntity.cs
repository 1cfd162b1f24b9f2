namespace GalnoZo.Entity
{
    /// <summary>
    /// A device request: the side (0 left, 1 right), the programmer, the earbuds' address and the
    /// client and product.
    /// </summary>
    public class ConnectEntity
    {
        public int CommunicationPort { get; set; }

        public string Programmer { get; set; }

        public string IP { get; set; }

        public string CustomerID { get; set; }

        public string ProductID { get; set; }

        public string TryOutUID { get; set; }
    }
}
