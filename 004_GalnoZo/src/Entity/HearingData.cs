namespace GalnoZo.Entity
{
    /// <summary>
    /// Air and bone thresholds per ear at the eight audiometric frequencies; null marks an untested
    /// point. The mask curves have no gaps.
    /// </summary>
    public class HearingData
    {
        public string FittingEar { get; set; }

        public int?[] HearingAir_L { get; set; }

        public int?[] HearingAir_R { get; set; }

        public int?[] HearingBone_L { get; set; }

        public int?[] HearingBone_R { get; set; }

        public int[] MaskAir_L { get; set; }

        public int[] MaskAir_R { get; set; }

        public int[] MaskBone_L { get; set; }

        public int[] MaskBone_R { get; set; }
    }
}
