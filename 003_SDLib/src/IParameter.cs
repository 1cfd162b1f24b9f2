/*
 * Declares one device setting, whose value can be read as an int, a double, a bool or an indexed
 * list, each view with its own limits and default. It also carries display text such as name,
 * units and module names, plus a validity check for each value kind.
 */
using System;

namespace SDLib
{
    public interface IParameter : ISDObject
    {
        string Id { get; }
        ParameterType Type { get; }
        bool IsConstant { get; }
        int Value { get; set; }
        int Min { get; }
        int Max { get; }
        int DefaultValue { get; }
        double DoubleValue { get; set; }
        double DoubleMin { get; }
        double DoubleMax { get; }
        double DoubleDefaultValue { get; }
        bool BooleanValue { get; set; }
        bool BooleanDefaultValue { get; }
        IIndexedList ListValues { get; }
        IIndexedTextList TextListValues { get; }
        string Name { get; }
        string Units { get; }
        string Description { get; }
        string ShortModuleName { get; }
        string LongModuleName { get; }
        bool IsValidIntValue(int value);
        bool IsValidDoubleValue(double value);
        bool IsValidBooleanValue(bool value);
    }
}
