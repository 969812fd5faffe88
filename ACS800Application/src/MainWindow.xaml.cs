using ACS800Application.Pages;
using ACS800Library.CodeFiles;
using ACS800ViewModelLibrary;
using ACS800ViewModelLibrary.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ACS800Application
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Binds the window to the shared application view model and shows its current page
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DataContext = IoC.Application;

            // Alerts come from any thread, so they are shown on the UI thread.
            BackgroundWorker.Instance.AlertRaisedEvent += (sender, e) =>
                Dispatcher.BeginInvoke(new System.Action(() => MessageBox.Show(this, e.Message, "ACS800")));

            IoC.Application.PropertyChanged += Application_PropertyChanged;
            ShowCurrentPage();
        }

        private void Application_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ApplicationViewModel.CurrentPage))
            {
                ShowCurrentPage();
            }
        }

        /// <summary>
        /// Builds the page of the current application page with the current page view model
        /// </summary>
        private void ShowCurrentPage()
        {
            ApplicationViewModel application = IoC.Application;
            BaseViewModel viewModel = application.CurrentPageViewModel;
            Page page;
            switch (application.CurrentPage)
            {
                case ApplicationPage.SystemConfigurationPage:
                    page = new SystemConfigurationPage(viewModel as SystemConfigurationViewModel);
                    break;
                case ApplicationPage.ChartPage:
                    page = new ChartPage(viewModel as ChartPageViewModel);
                    break;
                case ApplicationPage.ExportDataPage:
                    page = new ExportDataPage(viewModel as ExportDataPageViewModel);
                    break;
                default:
                    page = new RemoteViewerPage(viewModel as RemoteViewerPageViewModel);
                    break;
            }
            MainFrame.Content = page;
        }
    }
}
