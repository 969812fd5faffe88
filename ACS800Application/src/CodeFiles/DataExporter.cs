using ACS800Library.CodeFiles;
using ACS800Library.ViewModels;
using ClosedXML.Excel;
using System.Data;
using System.Linq;

namespace ACS800Application.CodeFiles
{
    /// <summary>
    /// Writes exported measurements to an Excel workbook
    /// </summary>
    public class DataExporter
    {
        /// <summary>
        /// One row per measurement time: the time, then Column0 to Column7, each headed by the
        /// descriptions of the data points logged under that index
        /// </summary>
        public void ExportToExcel(MeasurementExportContainer data, string path)
        {
            DataTable table = data.Measurements.CopyToDataTable();
            for (int index = 0; index < 8; index++)
            {
                string[] descriptions = data.Definitions.Where(d => d.IndexNumber == index).Select(d => d.Description).ToArray();
                if (descriptions.Any())
                {
                    table.Columns["Column" + index].ColumnName = string.Join(" / ", descriptions);
                }
            }

            using (var workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.Worksheets.Add(table, "Measurements");
                sheet.Column(1).Style.DateFormat.Format = "yyyy-MM-dd HH:mm:ss";
                sheet.Columns().AdjustToContents();
                workbook.SaveAs(path);
            }
        }
    }
}
