/*
 * Lists the wireless programmer choices passed to a device scan, with zero meaning the platform
 * default.
 */
namespace SDLib
{
    public enum WirelessProgrammerType
    {
        kPlatformDefault = 0,
        kNoahlinkWireless = 1,
	    kRSL10 = 2,
    }
}
