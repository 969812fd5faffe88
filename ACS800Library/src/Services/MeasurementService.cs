/*
 * Reads and writes the measurements table with raw SQL over one ACS800DBContext, created in the
 * constructor and reused by every method of the instance. Inserts go as a single batch built from
 * each Measurement's InsertStatement. The reset empties the table and restarts its identity. One
 * reader averages measurements into equal time buckets, about 800 at most, per data point and
 * index. The export reader pivots values by IndexNumber into eight columns and fetches the
 * index-to-description pairs that label them.
 */
using ACS800Library.Models;
using ACS800Library.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace ACS800Library.Services
{
    public class MeasurementService
    {
        /// <summary>
        /// Created once per service instance and shared by all its queries, so calls on one
        /// instance use the same context.
        /// </summary>
        ACS800DBContext ctx;

        public MeasurementService()
        {
            ctx = new ACS800DBContext();
        }

        /// <summary>
        /// All rows go to the server as one batch of concatenated INSERT statements; an empty list
        /// sends nothing and gives false.
        /// </summary>
        public bool InsertMeasurements(List<Measurement> measurements)
        {
            if (measurements.Count == 0)
            {
                return false;
            }

            string sql = "";
            // Each row adds one INSERT statement to the text, so n measurements produce a command
            // holding n statements back to back.
            foreach (Measurement m in measurements)
            {
                sql += m.InsertStatement;
            }

            // The affected-row count is summed over the whole batch, so the result is true as soon
            // as any row was inserted.
            return ctx.Database.ExecuteSqlCommand(sql) > 0;
        }

        public bool ResetMeasurementsTable()
        {
            // Truncating empties the table, and the reseed makes the next identity value start
            // again from 1. Neither statement counts rows, so success is the absence of an exception.
            string sql = "TRUNCATE TABLE tbl_Measurements; DBCC CHECKIDENT('tbl_Measurements', reseed, 1);";

            ctx.Database.ExecuteSqlCommand(sql);
            return true;
        }

        public List<Measurement> GetLatestMeasurements()
        {
            // The script takes the span from the oldest to the newest timestamp and the gap
            // between the newest and the one before it. A zero gap, for example when only one
            // distinct time exists, leaves the interval at 1 second. If the span holds more than
            // 800 gaps, the interval becomes span/800; otherwise it is the gap. For example, a
            // span of 3600 s with a 1 s gap gives 3600 > 800, so the interval is 3600/800 = 4 s. A
            // span of 600 s with a 5 s gap gives 120, so the interval is 5 s.
            string sql = @"DECLARE @startDate DATETIME
                            DECLARE @endDate DATETIME
                            DECLARE @maxMeasurements INT = 800
                            DECLARE @timeBetweenMeasurementsInSeconds INT

                            SELECT @startDate = MIN(MeasurementDateTime), @endDate = MAX(MeasurementDateTime) FROM tbl_Measurements;

                            SELECT @timeBetweenMeasurementsInSeconds = ISNULL(DATEDIFF(s, (SELECT TOP 1 MeasurementDateTime FROM tbl_Measurements WHERE MeasurementDateTime < @endDate ORDER BY MeasurementDateTime DESC), @endDate), 0)

                            PRINT @timeBetweenMeasurementsInSeconds

                            DECLARE @diffSeconds INT;

                                        SELECT @diffSeconds = DATEDIFF(s, @startDate, @endDate);

                                        PRINT @diffSeconds

                            DECLARE @interval INT = 1;

                                        IF(@timeBetweenMeasurementsInSeconds > 0)
                            BEGIN

                                IF(@diffSeconds / @timeBetweenMeasurementsInSeconds > @maxMeasurements)

                                BEGIN
                                    SELECT @interval = @diffSeconds / @maxMeasurements

                                    PRINT @interval

                                END
                                ELSE

                                BEGIN
                                    SELECT @interval = @timeBetweenMeasurementsInSeconds

                                END
                            END

                            SELECT DATEADD(s, (DATEDIFF(s, @startDate, MeasurementDateTime) / @interval) *@interval, @startDate) AS MeasurementDateTime,
                                  AVG(Value) AS[Value],
	                               DataPointID, 
	                               IndexNumber
                            FROM tbl_Measurements
                            GROUP BY DATEADD(s, (DATEDIFF(s, @startDate, MeasurementDateTime) / @interval) *@interval, @startDate), DataPointID, 
	                               IndexNumber
                            ORDER BY DATEADD(s, (DATEDIFF(s, @startDate, MeasurementDateTime) / @interval) *@interval, @startDate); ";

            // Each time is floored to the start of its bucket, counted from the oldest time.
            // Values that share a bucket, a DataPointID and an IndexNumber are averaged into one
            // row. With a 4 s interval, readings 0 to 3 s after the start all get the start time.
            // An empty table returns an empty list.
            return ctx.Database.SqlQuery<Measurement>(sql).ToList();
        }

        public bool HasExportableData()
        {
            string sql = "SELECT COUNT(*) FROM tbl_Measurements";

            // COUNT(*) always returns exactly one row, so this is true exactly when the table
            // holds at least one measurement.
            return ctx.Database.SqlQuery<int>(sql).FirstOrDefault() > 0;
        }

        public MeasurementExportContainer GetExportData()
        {
            MeasurementExportContainer container = new MeasurementExportContainer();

            // The inner select keeps only time, value and index, so the pivot groups by time
            // alone; including DataPointID would split the rows. The pivot gives one row per
            // distinct timestamp with IndexNumber 0 to 7 as columns and drops any other index. MAX
            // picks one value when a time and index repeat. For example, rows (t, 0, 1.5) and (t,
            // 3, 2.0) become one row t with Column0 1.5 and Column3 2.0, and the other columns
            // null.
            string sql = @"SELECT piv.MeasurementDateTime,
                                   piv.[0] AS Column0,
                                   piv.[1] AS Column1,
                                   piv.[2] AS Column2,
                                   piv.[3] AS Column3,
                                   piv.[4] AS Column4,
                                   piv.[5] AS Column5,
                                   piv.[6] AS Column6,
                                   piv.[7] AS Column7
                            FROM
                            (
                                SELECT MeasurementDateTime,
                                       Value,
                                       IndexNumber
                                FROM tbl_Measurements
                            ) AS source
                            PIVOT
                            (
                                MAX([Value])
                                FOR IndexNumber IN ([0], [1], [2], [3], [4], [5], [6], [7])
                            ) piv
                            ORDER BY piv.MeasurementDateTime ";

            container.Measurements = ctx.Database.SqlQuery<MeasurementExportItem>(sql).ToList();

            // Pairs each IndexNumber with its data point's Description so the pivoted columns can
            // be labelled. DISTINCT collapses the many rows per index. An index used by two data
            // points yields two rows, and the inner join drops measurements whose data point has
            // no row.
            sql = @"SELECT DISTINCT
                           tbl_Measurements.IndexNumber,
                           tbl_Measurements.DataPointID,
                           Description
                    FROM tbl_Measurements
                        INNER JOIN tbl_DataPoints
                            ON tbl_DataPoints.DataPointID = tbl_Measurements.DataPointID
                    ORDER BY tbl_Measurements.IndexNumber";

            container.Definitions = ctx.Database.SqlQuery<MeasurementExportDefinitionItem>(sql).ToList();

            return container;
        }
    }
}
