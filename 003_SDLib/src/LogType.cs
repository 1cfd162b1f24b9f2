/*
 * Lists the data log kinds taken by log generation and reset, with zero as unknown.
 */
namespace SDLib
{
    public enum LogType
    {
        kUnknownLog = 0,
        kShort,
        kLong,
        kUsageTime
    };
}
