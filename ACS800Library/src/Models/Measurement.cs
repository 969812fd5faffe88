/*
 * Maps one row of the measurements table for Entity Framework and can render that row as a literal
 * SQL INSERT statement, which MeasurementService joins with others into one batch.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Globalization;

namespace ACS800Library.Models
{
    [Table("tbl_Measurements")]
    public class Measurement
    {
        [Key]
        public long MeasurementID { get; set; }

        [Column("DataPointID")]
        public int DataPointID { get; set; }

        [Column("MeasurementDateTime")]
        public DateTime MeasurementDateTime { get; set; }

        public int IndexNumber { get; set; }

        [Column("Value")]
        public decimal Value { get; set; }

        public string InsertStatement
        {
            get
            {
                // MeasurementID is left out so the database generates it. Invariant culture keeps
                // a decimal such as 12.5 written as 12.5 rather than 12,5, so SQL reads the
                // literal as one number.
                return "INSERT INTO tbl_Measurements (DataPointID, MeasurementDateTime, IndexNumber, Value) VALUES ("
                    + DataPointID.ToString(CultureInfo.InvariantCulture) + ", "
                    + "'" + MeasurementDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff tt", CultureInfo.InvariantCulture) + "',"
                    + IndexNumber.ToString(CultureInfo.InvariantCulture) + ", "
                    + Value.ToString(CultureInfo.InvariantCulture)
                    + ")";
            }
        }
    }
}
