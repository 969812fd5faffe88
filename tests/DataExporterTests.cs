using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ACS800Application.CodeFiles;
using ACS800Library.ViewModels;
using ClosedXML.Excel;
using Xunit;

namespace ACS800.Tests
{
    public class DataExporterTests
    {
        [Fact]
        public void WritesOneRowPerTimeWithColumnsHeadedByTheDescriptions()
        {
            // Two definitions share IndexNumber 0, so their descriptions share one header joined
            // by " / ". Indexes 1 and 3 have none and keep the names "Column1" and "Column3".
            // Index N lands in sheet column N + 2, after the time column, so index 2 is column 4.
            var time = new DateTime(2026, 12, 13, 9, 0, 0);
            var data = new MeasurementExportContainer
            {
                Definitions = new List<MeasurementExportDefinitionItem>
                {
                    new MeasurementExportDefinitionItem { IndexNumber = 0, DataPointID = 1, Description = "Motor speed" },
                    new MeasurementExportDefinitionItem { IndexNumber = 0, DataPointID = 4, Description = "Motor torque" },
                    new MeasurementExportDefinitionItem { IndexNumber = 2, DataPointID = 3, Description = "Motor current" },
                },
                Measurements = new List<MeasurementExportItem>
                {
                    new MeasurementExportItem { MeasurementDateTime = time, Column0 = 1480m, Column2 = 20.5m },
                    new MeasurementExportItem { MeasurementDateTime = time.AddSeconds(10), Column0 = -1200m },
                }
            };
            // A fresh file name per run keeps parallel runs apart, and the finally block removes
            // the file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                new DataExporter().ExportToExcel(data, path);

                using (var workbook = new XLWorkbook(path))
                {
                    IXLWorksheet sheet = workbook.Worksheet("Measurements");
                    Assert.Equal(new[] { "MeasurementDateTime", "Motor speed / Motor torque", "Column1", "Motor current", "Column3" },
                        Enumerable.Range(1, 5).Select(c => sheet.Cell(1, c).GetString()));
                    Assert.Equal(time, sheet.Cell(2, 1).GetDateTime());
                    Assert.Equal(1480, sheet.Cell(2, 2).GetDouble());
                    // An unset value is an empty cell, not zero.
                    Assert.True(sheet.Cell(2, 3).IsEmpty());
                    Assert.Equal(20.5, sheet.Cell(2, 4).GetDouble());
                    Assert.Equal(-1200, sheet.Cell(3, 2).GetDouble());
                    // Two measurements give rows 2 and 3 only, under the header row.
                    Assert.True(sheet.Cell(4, 1).IsEmpty());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
