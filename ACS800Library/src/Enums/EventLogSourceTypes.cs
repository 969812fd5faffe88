/*
 * Event log categories; BackgroundWorker logs failed measurement inserts as Error.
 */
namespace ACS800Library.Enums
{
    public enum EventLogSourceTypes
    {
        Alarm,
        Error,
        Debug,
        System,
        Device
    }
}
