namespace GalnoZo.Entity
{
    /// <summary>
    /// A device test request: the side (0 left, 1 right), tone frequency and level, the memory or
    /// memories, and the client.
    /// </summary>
    public class CommonEntity
    {
        public int CommunicationPort { get; set; }

        public int Frequency { get; set; }

        public int Amplitude { get; set; }

        public int Memory { get; set; }

        public int[] Memory_L { get; set; }

        public int[] Memory_R { get; set; }

        public string CustomerID { get; set; }
    }
}
