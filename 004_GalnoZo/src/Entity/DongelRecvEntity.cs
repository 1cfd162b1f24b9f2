namespace GalnoZo.Entity
{
    /// <summary>
    /// A frame the dongle received.
    /// </summary>
    public class DongelRecvEntity
    {
        public byte[] byterecv_data { get; set; }

        public int recv_bytes { get; set; }
    }
}
