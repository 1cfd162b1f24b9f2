namespace GalnoZo.Entity
{
    /// <summary>
    /// The settings of a fitting that hold for every memory, and the gain (low, mid, high input
    /// level) and MPO curves per ear at eight points.
    /// </summary>
    public class FittingGlobal
    {
        public int SpecialFlag_L { get; set; }

        public int SpecialFlag_R { get; set; }

        public int SceneAI_L { get; set; }

        public int SceneAI_R { get; set; }

        public int Experienced { get; set; }

        public int Formula { get; set; }

        public int Volume_Control { get; set; }

        public int Sound_Volume { get; set; }

        public int Usage_Statistics { get; set; }

        public int[] GLow_L { get; set; }

        public int[] GLow_R { get; set; }

        public int[] GMid_L { get; set; }

        public int[] GMid_R { get; set; }

        public int[] GHigh_L { get; set; }

        public int[] GHigh_R { get; set; }

        public int[] MPO_L { get; set; }

        public int[] MPO_R { get; set; }
    }
}
