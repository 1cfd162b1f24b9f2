namespace GalnoZo.Entity
{
    /// <summary>
    /// A fitting calculation request: the fitting and the memory to calculate.
    /// </summary>
    public class ScanEntiey
    {
        public Personalize_Info Personalize_Info { get; set; }

        public int MemoryId { get; set; }
    }
}
