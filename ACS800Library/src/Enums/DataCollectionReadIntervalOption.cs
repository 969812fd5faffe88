/*
 * Read intervals whose numeric value is the interval in seconds, each labelled for
 * DescriptionAttr. Example: FiveSeconds times 1000 would set TimerIntervalInMilliseconds to 5000,
 * giving a 50 second insert interval.
 */
using System.ComponentModel;
using ACS800Library.CodeFiles;


namespace ACS800Library.Enums
{
    public enum DataCollectionReadIntervalOption
    {
        [Description("One second")]
        OneSecond = 1,
        [Description("Two seconds")]
        TwoSeconds = 2,
        [Description("Three seconds")]
        ThreeSeconds = 3,
        [Description("Four seconds")]
        FourSeconds = 4,
        [Description("Five seconds")]
        FiveSeconds = 5,
        [Description("Ten seconds")]
        TenSeconds = 10,
        [Description("Fifteen seconds")]
        FifteenSeconds = 15,
        [Description("Thirty seconds")]
        ThirtySeconds = 30,
        [Description("One minute")]
        OneMinute = 60,
    }
}
