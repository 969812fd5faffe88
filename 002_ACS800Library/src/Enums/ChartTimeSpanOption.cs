using System.ComponentModel;
using ACS800Library.CodeFiles;

namespace ACS800Library.Enums
{
    /// <summary>
    /// Each description is the text DescriptionAttr returns for that option.
    /// </summary>
    public enum ChartTimeSpanOption
    {
        [Description("Fifteen minutes")]
        FifteenMinutes = 0,
        [Description("One hour")]
        Hour = 1,
        [Description("Four hours")]
        FourHours = 2,
        [Description("One day")]
        Day = 3
    }
}
