using ACS800Application.CodeFiles;
using ACS800Library.Services;
using ACS800ViewModelLibrary.ViewModels;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ACS800Application.Pages
{
    /// <summary>
    /// Interaction logic for ExportDataPage.xaml
    /// </summary>
    public partial class ExportDataPage : BasePage<ExportDataPageViewModel>
    {
        /// <summary>
        /// Written on the worker task and read in the continuation, which runs only after the work
        /// finishes.
        /// </summary>
        private string exportResults;

        /// <summary>
        /// Default constructor for the class (attaches internal view model)
        /// </summary>
        public ExportDataPage()
        {
        }

        /// <summary>
        /// Specific constructor for the class (attaches specific view model)
        /// </summary>
        public ExportDataPage(ExportDataPageViewModel specificViewModel)
            : base(specificViewModel)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Standard on-click event handler for the export path button
        /// </summary>
        private void btnRefreshDrivesClick(object sender, RoutedEventArgs e)
        {
            //create the save file dialog
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.Filter = "Excel files (*.xlsx)|*.xlsx|All files (*.*)|*.*";
            // The "yyy" pattern gives a four-digit year, so the default name reads like
            // "03-07-2024-exported-data.xlsx".
            fileDialog.FileName = DateTime.Now.ToString("MM-dd-yyy") + "-exported-data.xlsx"; 

            // ShowDialog returns a nullable bool; only an explicit true keeps the chosen path.
            if (fileDialog.ShowDialog() == true)
            {
                //set the file path
                ((ExportDataPageViewModel)DataContext).ExportPath = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Event handler for btnExport click
        /// </summary>
        private void btnExportClick(object sender, RoutedEventArgs e)
        {
            // Set before the task starts so the page shows the busy state while the export runs
            // off the UI thread.
            ViewModel.IsExporting = true;
            ViewModel.ExportResults = "";

            // Measurement reading and the spreadsheet write run on a pool thread so the window
            // stays responsive.
            Task.Factory.StartNew(() =>
                {
                    //get the raw data
                    MeasurementService measurementService = new MeasurementService();
                    if (measurementService.HasExportableData())
                    {
                        //we have data
                        var data = measurementService.GetExportData();
                        // The "#,###" format groups thousands, e.g. 12345 shows as "12,345"; a
                        // count of zero gives an empty number.
                        exportResults = "Total number of records exported: " + data.Measurements.Count.ToString("#,###");
                        
                        //save as excel file
                        var path = ViewModel.ExportPath;
                        DataExporter exporter = new DataExporter();
                        exporter.ExportToExcel(data, path);
                    }
                    else
                    {
                        // With no data, no file is written and the chosen path is not used.
                        exportResults = "There are no records to export. Please run data collection first";
                    }
                }
            ).ContinueWith((prevTask) =>
                {
                    // The continuation runs whether or not the task faulted, so the busy state is
                    // always cleared; a failed read or write shows its error instead of the count.
                    ViewModel.IsExporting = false;
                    ViewModel.ExportResults = prevTask.IsFaulted
                        ? "The export failed: " + prevTask.Exception.GetBaseException().Message
                        : exportResults;
                }
            );
        }
    }
}
