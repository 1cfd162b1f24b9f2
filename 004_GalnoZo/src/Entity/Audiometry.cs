namespace GalnoZo.Entity
{
    /// <summary>
    /// In-situ audiometry per ear at the eight frequencies; null marks an untested point.
    /// </summary>
    public class Audiometry
    {
        public int?[] Audiometry_L { get; set; }

        public int?[] Audiometry_R { get; set; }
    }
}
