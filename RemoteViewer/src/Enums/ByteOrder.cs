/*
 * Names byte orders for multi-byte values; aliases share a value, so BigEndian equals
 * BigEndianHighWordFirst.
 */
namespace RemoteViewer.Enums
{
    public enum ByteOrder
    {
        BigEndian = 1,
        BigEndianHighWordFirst = 1,
        LittleEndian = 2,
        LittleEndianLowWordFirst = 2,
        BigEndianLowWordFirst = 3,
        LittleEndianHighWordFirst = 4,
    };
}
