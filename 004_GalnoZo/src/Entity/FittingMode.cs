/*
 * Holds one memory's fine tuning as integer settings, each in a left and right pair; the class has
 * no memory id of its own, and Personalize_Info keeps these in a list.
 */
namespace GalnoZo.Entity
{
    /// <summary>
    /// The fine tuning of one memory (mode), per ear.
    /// </summary>
    public class FittingMode
    {
        /// <summary>
        /// No range is checked here: each value is stored as given, and the _L and _R members of a
        /// pair are set independently.
        /// </summary>
        public int Volume_L { get; set; }

        public int Volume_R { get; set; }

        public int Sharpness_L { get; set; }

        public int Sharpness_R { get; set; }

        public int OwnVoice_L { get; set; }

        public int OwnVoice_R { get; set; }

        public int LoudOptimize_L { get; set; }

        public int LoudOptimize_R { get; set; }

        public int SoftOptimize_L { get; set; }

        public int SoftOptimize_R { get; set; }

        public int VibrateOcclude_L { get; set; }

        public int VibrateOcclude_R { get; set; }

        public int Loudness_L { get; set; }

        public int Loudness_R { get; set; }

        public int Clarity_L { get; set; }

        public int Clarity_R { get; set; }

        public int Echo_L { get; set; }

        public int Echo_R { get; set; }

        public int RustlingNoise_L { get; set; }

        public int RustlingNoise_R { get; set; }

        public int Nasality_L { get; set; }

        public int Nasality_R { get; set; }

        public int BuzzingNoise_L { get; set; }

        public int BuzzingNoise_R { get; set; }

        public int FeedbackSuppress_L { get; set; }

        public int FeedbackSuppress_R { get; set; }

        public int NoiseSuppress_L { get; set; }

        public int NoiseSuppress_R { get; set; }

        /// <summary>
        /// New-service products carry ImpulseSuppress_Allow and ImpulseSuppress_Default for this
        /// pair.
        /// </summary>
        public int ImpulseSuppress_L { get; set; }

        public int ImpulseSuppress_R { get; set; }

        public int WindSuppress_L { get; set; }

        public int WindSuppress_R { get; set; }

        /// <summary>
        /// Products carry Allow_MicDirection, the direction names and MicDirection_Default for this
        /// pair.
        /// </summary>
        public int MicDirection_L { get; set; }

        public int MicDirection_R { get; set; }
    }
}
