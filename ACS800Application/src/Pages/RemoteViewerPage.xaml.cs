using ACS800ViewModelLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ACS800Application.Pages
{
    /// <summary>
    /// Interaction logic for RemoteViewerPage.xaml
    /// </summary>
    public partial class RemoteViewerPage : BasePage<RemoteViewerPageViewModel>
    {
        /// <summary>
        /// Default constructor for the class (attaches internal view model)
        /// </summary>
        public RemoteViewerPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Specific constructor for the class (attaches specific view model)
        /// </summary>
        public RemoteViewerPage(RemoteViewerPageViewModel specificViewModel)
            : base(specificViewModel)
        {
            //set the theme
            Telerik.Windows.Controls.StyleManager.ApplicationTheme = new Telerik.Windows.Controls.Windows8TouchTheme();
            InitializeComponent();
        }

        #region Event Handlers
        /// <summary>
        /// Event handler for the page's load event
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //we destroy the viewer here and the page unloaded events because there are bugs in the event handlers of the VNC viewer in this application space... These lines must be here... 
            theViewer.Destroy();
            // The viewer is destroyed and detached first, and the collector is forced to run
            // finalizers, before a fresh viewer replaces it.
            grid1.Children.Remove(theViewer);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            //recreate the viewer because the nested destroys (?) prevent us from fully destroying it in the Unloaded event
            theViewer = new Controls.TouchScreenViewerControlWPF();
            theViewer.HorizontalAlignment = HorizontalAlignment.Stretch;
            theViewer.VerticalAlignment = VerticalAlignment.Stretch;
            // The same name is kept so code that looks up the viewer by name still finds it.
            theViewer.Name = "theViewer";
            grid1.Children.Add(theViewer);

            //now connect to the data communications channel
            ACS800Library.CodeFiles.BackgroundWorker backgroundWorker = ACS800Library.CodeFiles.BackgroundWorker.Instance;

            // The port comes from the ServerPortNumber setting; Convert.ToInt32 yields 0 when the
            // setting is missing and throws when it is not a number.
            theViewer.Connect(backgroundWorker.CurrentCommunicationChannel.FullPath, Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ServerPortNumber"]));

            //let's grab our current window size, to ensure we properly size our text block so that it displays properly, and also resize the viewer 
            double width = Application.Current.MainWindow.ActualWidth;
            double height = Application.Current.MainWindow.ActualHeight;
            // The margins subtract header and border space, e.g. an 800 by 600 window gives a 784
            // by 505 viewer display.
            txtDefault.Height = (int)height - 45;
            txtDefault.Width  = (int)width - 16;
            theViewer.DisplayHeight = (int)height - 95;
            theViewer.DisplayWidth = (int)width - 16;
        }

        /// <summary>
        /// Event handler for the page's size changed event
        /// </summary>
        private void BasePage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //let's grab our current window size, to ensure we properly size our text block so that it displays properly, and also resize the viewer 
            double width = Application.Current.MainWindow.ActualWidth;
            double height = Application.Current.MainWindow.ActualHeight;
            // Same sizing as on load, repeated so the text block and viewer follow window resizes.
            txtDefault.Height = (int)height - 45;
            txtDefault.Width = (int)width - 16;
            theViewer.DisplayHeight = (int)height - 95;
            theViewer.DisplayWidth = (int)width - 16;
        }

        /// <summary>
        /// Event handler for the page's unloaded event
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Tears the viewer down on leaving the page; the load handler rebuilds it on return.
            theViewer.Destroy();
            grid1.Children.Remove(theViewer);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        #endregion
    }
}
