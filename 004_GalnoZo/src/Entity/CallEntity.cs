namespace GalnoZo.Entity
{
    /// <summary>
    /// What the fitting library answers a call: its result and the bytes to send to the device.
    /// </summary>
    public class CallEntity
    {
        public byte[] result_data { get; set; }

        public byte[] bytesend_data { get; set; }

        public int send_bytes { get; set; }
    }
}
