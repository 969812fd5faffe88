/*
 * Writes and reads event log entries, each call opening and disposing its own ACS800DBContext, so
 * no state is shared between methods. The writers save through Entity Framework and return the
 * generated entry ID. The overload that builds the entry from separate values first cuts the
 * description to 1000 and the stack trace to 2000 characters. The readers filter by a date range
 * that includes the whole end day and sort newest first. Two of them load the related SourceType
 * through Entity Framework; the export reader runs parameterised raw SQL that joins the device
 * table.
 */
using ACS800Library.Enums;
using ACS800Library.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ACS800Library.Services
{
    public class EventLogService
    {
        #region Public methods

        /// <summary>
        /// SaveChanges writes the generated key back into the passed entity, so the caller's object
        /// carries the new ID as well as the return value.
        /// </summary>
        public static int AddLogEntry(EventLogEntry entry)
        {
            using (ACS800DBContext ctx = new ACS800DBContext())
            {
                ctx.EventLogEntries.Add(entry);
                ctx.SaveChanges();
                return entry.EventLogEntryID;
            }
        }

        /// <summary>
        /// The source type is stored as the enum member's name, because ToString is used rather
        /// than its number; deviceId defaults to 0 when the caller gives none.
        /// </summary>
        public static int AddLogEntry(EventLogSourceTypes sourceTypeId, string description, DateTime logDate, string stackTrace = null, int deviceId = 0)
        {
            using (ACS800DBContext ctx = new ACS800DBContext())
            {
                // A 2500-character trace keeps its first 2000 characters; null texts pass through
                // unchanged and are stored as null.
                if (stackTrace != null && stackTrace.Length > 2000)
                {
                    stackTrace = stackTrace.Substring(0, 2000);
                }

                if (description != null && description.Length > 1000)
                {
                    description = description.Substring(0, 1000);
                }

                EventLogEntry eventLogEntry = new EventLogEntry
                {
                    SourceTypeID = sourceTypeId.ToString(),
                    Description = description,
                    Date = logDate,
                    StackTrace = stackTrace,
                    DeviceID = deviceId
                };

                ctx.EventLogEntries.Add(eventLogEntry);
                ctx.SaveChanges();
                return eventLogEntry.EventLogEntryID;
            }
        }

        public static EventLogEntry GetLogEntry(int logId)
        {
            using (ACS800DBContext ctx = new ACS800DBContext())
            {
                // Single throws when no entry has this ID, so a missing ID surfaces as an
                // exception rather than as null.
                return ctx.EventLogEntries.Where(a => a.EventLogEntryID == logId).Single();
            }
        }

        public static List<EventLogEntry> GetLogEntries(DateTime startDate, DateTime endDate, int deviceId)
        {
            using (ACS800DBContext ctx = new ACS800DBContext())
            {
                // The end date becomes midnight after its day, so 31 March 14:00 becomes 1 April
                // 00:00; that midnight itself is excluded.
                endDate = endDate.Date.AddDays(1);

                // Include loads SourceType in the same query, and ToList runs it while the context
                // is still open; without them the results would need the context after it is
                // disposed.
                var logEntries = ctx.EventLogEntries
                    .Include("SourceType")
                    .Where(a => a.Date >= startDate && a.Date < endDate && a.DeviceID == deviceId)
                    .OrderByDescending(b => b.Date)
                    .ToList();

                return logEntries;
            }
        }

        /// <summary>
        /// A null source type returns entries from all sources; in both branches the end bound is
        /// exclusive.
        /// </summary>
        public static List<EventLogEntry> GetLogEntries(DateTime startDate, DateTime endDate, string sourceTypeId = null )
        {
            using (ACS800DBContext ctx = new ACS800DBContext())
            {
                // startDate keeps its time of day here, so an entry earlier on the start day is
                // excluded; only the end is widened to the next midnight.
                endDate = endDate.Date.AddDays(1);

                if (sourceTypeId == null)
                {
                    return ctx.EventLogEntries
                        .Include("SourceType")
                        .Where(a => a.Date >= startDate && a.Date < endDate)
                        .OrderByDescending(b => b.Date)
                        .ToList();
                }
                else
                {
                    return ctx.EventLogEntries
                        .Include("SourceType")
                        .Where(a => a.Date >= startDate && a.Date < endDate && a.SourceTypeID == sourceTypeId)
                        .OrderByDescending(b => b.Date)
                        .ToList();
                }
            }
        }


        public static List<EventLogExportItem> GetLogExportEntries(DateTime startDate, DateTime endDate)
        {
            using (ACS800DBContext ctx = new ACS800DBContext())
            {
                // Unlike GetLogEntries, both bounds become whole days here. The start is cut to
                // its midnight and the end moves to the following midnight, so 3 March 10:00 to 5
                // March 08:00 covers 3 March 00:00 up to, but not including, 6 March 00:00.
                DateTime midnight = endDate.Date.AddDays(1);

                // The LEFT JOIN keeps entries that have no matching device row, and COALESCE shows
                // those entries' Device as 'System'. The aliases name the columns that SqlQuery
                // maps onto EventLogExportItem properties.
                var sql = @"SELECT LogDate AS [Date],
                                       SourceTypeID AS EventSource,
                                       COALESCE(LongDescription, 'System') AS Device,
                                       [Description],
                                       StackTrace
                                FROM tbl_EventLog
                                LEFT JOIN dbo.tbl_IODevices ON tbl_IODevices.DeviceID = tbl_EventLog.DeviceID ";

                sql += "WHERE LogDate >= @startDate AND LogDate < @endDate";

                sql += " ORDER BY LogDate DESC";

                // The dates travel as SQL parameters rather than as text inside the statement.
                return ctx.Database.SqlQuery<EventLogExportItem>(sql,
                    new SqlParameter("@startDate", startDate.Date),
                    new SqlParameter("@endDate", midnight)).ToList();
            }
        }

        #endregion Public methods
    }
}
