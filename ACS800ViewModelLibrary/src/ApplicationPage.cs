/*
 * Lists the pages the application can show, each with a display label held in its Description
 * attribute.
 */
using System.ComponentModel;

namespace ACS800ViewModelLibrary
{
    public enum ApplicationPage
    {
        [Description("Remote Viewer")]
        RemoteViewer,
        [Description("System Configuration")]
        SystemConfigurationPage,
        [Description("Chart Page")]
        ChartPage,
        [Description("Export Data")]
        ExportDataPage
    }
}
