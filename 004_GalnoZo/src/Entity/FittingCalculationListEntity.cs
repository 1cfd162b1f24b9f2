namespace GalnoZo.Entity
{
    /// <summary>
    /// The result of a fitting calculation for one memory: per ear, at the product's frequencies,
    /// the gains for soft, medium and loud input and the maximum output as they go into the
    /// device, and the device's frequency response with them.
    /// </summary>
    public class FittingCalculationListEntity
    {
        public int MemoryId { get; set; }

        public int[] Frequency { get; set; }

        public int[] GLow_L { get; set; }

        public int[] GMid_L { get; set; }

        public int[] GHigh_L { get; set; }

        public int[] MPO_L { get; set; }

        public double[] Response_L { get; set; }

        public int[] GLow_R { get; set; }

        public int[] GMid_R { get; set; }

        public int[] GHigh_R { get; set; }

        public int[] MPO_R { get; set; }

        public double[] Response_R { get; set; }
    }
}
