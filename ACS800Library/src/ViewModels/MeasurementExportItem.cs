/*
 * Holds one exported row, made up of a timestamp plus eight nullable values Column0 through
 * Column7, where null means the row has no value for that column.
 */
using System;

namespace ACS800Library.ViewModels
{
    public class MeasurementExportItem
    {
        public DateTime MeasurementDateTime { get; set; }

        public decimal? Column0 { get; set; }

        public decimal? Column1 { get; set; }

        public decimal? Column2 { get; set; }

        public decimal? Column3 { get; set; }

        public decimal? Column4 { get; set; }

        public decimal? Column5 { get; set; }

        public decimal? Column6 { get; set; }

        public decimal? Column7 { get; set; }
    }
}
