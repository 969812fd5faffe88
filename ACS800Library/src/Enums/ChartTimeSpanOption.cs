/*
 * Time span choices, numbered 0 to 3 from shortest to longest, each with a label that
 * DescriptionAttr returns.
 */
using System.ComponentModel;
using ACS800Library.CodeFiles;

namespace ACS800Library.Enums
{
    public enum ChartTimeSpanOption
    {
        [Description("Fifteen minutes")]
        Minutes15 = 0,
        [Description("One hour")]
        Hours1 = 1,
        [Description("Four hours")]
        Hours4 = 2,
        [Description("One day")]
        Hours24 = 3
    }
}
