/*
 * Groups measurement rows for export with the definitions that describe their columns; the
 * constructor starts both lists empty so callers can add items without null checks.
 */
using System.Collections.Generic;

namespace ACS800Library.ViewModels
{
    public class MeasurementExportContainer
    {
        public MeasurementExportContainer()
        {
            Measurements = new List<MeasurementExportItem>();
            Definitions = new List<MeasurementExportDefinitionItem>();
        }

        public List<MeasurementExportDefinitionItem> Definitions { get; set; }

        public List<MeasurementExportItem> Measurements { get; set; }
    }
}
