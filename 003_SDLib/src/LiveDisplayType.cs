/*
 * Lists the kinds of live display, with zero as the unknown kind and the others numbered from one
 * upward.
 */
namespace SDLib
{
    public enum LiveDisplayType
    {
        kUnknownLiveDisplay = 0,
        kNoiseReduction,
        kAGCO,
        kFeedbackCanceller,
        kWDRC,
        kEC,
        kBPL,
        kFinalGains,
        kOutputLevels
    };
}
