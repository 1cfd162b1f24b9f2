namespace GalnoZo.Entity
{
    /// <summary>
    /// Which clients to list: a client, or a key word matched against name and phone, one page at a
    /// time (page 1 first; a PageSize of 0 gives all).
    /// </summary>
    public class SelectParm
    {
        public string CustomerID { get; set; }

        public string KeyWord { get; set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }
    }
}
