/*
 * Lists the value kinds a parameter can have, with zero as unknown.
 */
namespace SDLib
{
    public enum ParameterType
    {
        kUnknownType = 0,
        kInteger,
        kDouble,
        kBoolean,
        kIndexedList,
        kIndexedTextList,
        kByte
    };
}
