namespace GalnoZo.Entity
{
    /// <summary>
    /// Earbuds found by a scan.
    /// </summary>
    public class ReturnBluetoothEntity
    {
        public string Address { get; set; }

        public string Name { get; set; }

        public bool Is_Both_Ears { get; set; }
    }
}
