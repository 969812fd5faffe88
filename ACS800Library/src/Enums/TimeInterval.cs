/*
 * Time units numbered 0 to 8, from Year, the largest, down to Millisecond.
 */
namespace ACS800Library.Enums
{
    public enum TimeInterval
    {
        Year = 0,
        Quarter = 1,
        Month = 2,
        Week = 3,
        Day = 4,
        Hour = 5,
        Minute = 6,
        Second = 7,
        Millisecond = 8,
    }
}
