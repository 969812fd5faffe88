/*
 * Describes one export column by linking an index number to a data point and its description.
 */
namespace ACS800Library.ViewModels
{
    public class MeasurementExportDefinitionItem
    {
        public int IndexNumber { get; set; }

        public int DataPointID { get; set; }

        public string Description { get; set; }
    }
}
