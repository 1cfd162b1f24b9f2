/*
 * Lists the test signal kinds a product's input can be set to, with zero meaning unspecified.
 */
namespace SDLib
{
    public enum InputSignalType
    {
        kUnspecifiedInputSignal = 0,
        kPureTone,
        kFlatComposite,
        kANSIComposite,
        kICRAComposite
    };

}
