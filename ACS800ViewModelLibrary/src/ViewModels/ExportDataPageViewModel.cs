/*
 * Holds the state for the export page: whether an export is running, the chosen export path and a
 * text result. Each setter ignores an unchanged value and otherwise notifies the UI; changing the
 * path also clears any previous result.
 */
using ACS800Library.CodeFiles;
using ACS800Library.Events;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class ExportDataPageViewModel: BaseViewModel
    {
        private bool isExporting;
       private string exportPath;
        private string exportResults;

        /// <summary>
        /// Both constructors only set the page title, so design-time and runtime instances start
        /// identical.
        /// </summary>
        public ExportDataPageViewModel(bool isDesignTime)
        {
            Titlevar = "Export Data";
        }

        public ExportDataPageViewModel() {
            Titlevar = "Export Data";
        }

        public bool IsExporting {
            get
            {
                return isExporting;
            }
            set {
                if (isExporting == value)
                {
                    return;
                }
                isExporting = value;
                RaisePropertyChanged(() => IsExporting);
            }
        }

        public string ExportPath
        {
            get
            {
                return exportPath;
            }
            set
            {
                if (exportPath == value)
                {
                    return;
                }
                // Results are cleared before the new path is stored, so a result left from the
                // earlier path is not shown beside the new one.
                ExportResults = string.Empty;
                exportPath = value;
                RaisePropertyChanged(() => ExportPath);
            }
        }

        public string ExportResults
        {
            get
            {
                return exportResults;
            }
            set
            {
                if (exportResults == value)
                {
                    return;
                }
                exportResults = value;
                RaisePropertyChanged(() => ExportResults);
            }
        }

    }
}
