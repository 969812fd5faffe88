/*
 * Shows a bindable page title and handles three header actions: unlocking remote control with an
 * administration password, locking it again on logout, and saving the remote viewer's bitmap as a
 * PNG. Unlocking runs from PromptForLogin through a Telerik prompt dialog to OnbtnPromptClosed,
 * which compares the typed text with the AdministrationPassword app setting. Login and logout both
 * write the shared IsControlUnlocked flag on the IoC application object. Screen capture looks for
 * a viewer among the controls under the header's parent and reports save failures through the
 * background worker's alert event.
 */
using ACS800Library.CodeFiles;
using ACS800Library.Events;
using ACS800ViewModelLibrary;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Linq;
using Telerik.Windows.Controls;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;

namespace ACS800Application.Controls
{
    /// <summary>
    /// Interaction logic for PageHeaderControl.xaml
    /// </summary>
    public partial class PageHeaderControl : UserControl
    {

        //title
        public string TitleVar
        {
            get { return (string)GetValue(TitleVarProperty); }
            set { SetValue(TitleVarProperty, value); }
        }
        /// <summary>
        /// The default value is an empty string, so TitleVar reads as "" rather than null until a
        /// binding or setter supplies a title.
        /// </summary>
        public static readonly DependencyProperty TitleVarProperty = DependencyProperty.Register("TitleVar", typeof(string), typeof(PageHeaderControl), new PropertyMetadata(""));

        /// <summary>
        /// Default constructor
        /// </summary>
        public PageHeaderControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handler for the prompt event
        /// </summary>
        private void PromptForLogin(object sender, RoutedEventArgs e)
        {
            // No password prompt appears on the system configuration page, so remote control
            // cannot be unlocked from there.
            if (ACS800ViewModelLibrary.IoC.Application.CurrentPage == ApplicationPage.SystemConfigurationPage)
            {
                return;
            }

            // Both styles come from this control's own resources: the alert style styles the
            // dialog window and the prompt style styles its content.
            Style alert = this.Resources["CustomRadAlertWindowStyle"] as Style;
            Style promptStyle = this.Resources["CustomRadPromptWindowStyle"] as Style;


            // Owner is set so the dialog centres on the containing window, and Closed sends the
            // user's choice to OnbtnPromptClosed.
            RadWindow.Prompt(new DialogParameters
            {
                WindowStyle = alert,
                ContentStyle = promptStyle,
                Content = "Please enter the administration password",
                OkButtonContent = "Submit",
                Header = "Unlock remote access",
                Closed = OnbtnPromptClosed,
                Owner = Window.GetWindow(this),
                DialogStartupLocation = WindowStartupLocation.CenterOwner
            });
        }

        /// <summary>
        /// Event handler for the prompt window dialog
        /// </summary>
        private void OnbtnPromptClosed(object sender, WindowClosedEventArgs e)
        {
            // Cancelling or closing the dialog without a result leaves the lock state as it was.
            if (e.DialogResult.HasValue)
            {
                if (e.DialogResult.Value == true)
                {
                    //check the administration password
                    if (e.PromptResult == ConfigurationManager.AppSettings["AdministrationPassword"])
                    {
                        //unlock remote controls
                        ACS800ViewModelLibrary.IoC.Application.IsControlUnlocked = true;
                    }
                    else
                    {
                        // A wrong password only shows this alert and does not reset
                        // IsControlUnlocked, so an already unlocked session stays unlocked.
                        Style alert = this.Resources["CustomRadAlertWindowStyle"] as Style;

                        RadWindow.Alert(new DialogParameters
                        {
                            WindowStyle = alert,
                            Content = "Incorrect password",
                            OkButtonContent = "Close",
                            Header = "Unlock remote access",
                            Owner = Window.GetWindow(this),
                            DialogStartupLocation = WindowStartupLocation.CenterOwner
                        });
                    }
                }
            }
        }


        /// <summary>
        /// Event handler for the logout event
        /// </summary>
        private void DoLogout(object sender, RoutedEventArgs e)
        {
            //lock remote controls
            ACS800ViewModelLibrary.IoC.Application.IsControlUnlocked = false;
        }

        /// <summary>
        /// SEH for the screen capture event
        /// </summary>
        private void DoScreenCapture(object sender, RoutedEventArgs e)
        {
            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.Filter = "PNG files (*.png)|*.png";
            // The suggested name starts with a month-day-year prefix; the "yyy" pattern writes the
            // year with at least three digits.
            fileDialog.FileName = DateTime.Now.ToString("MM-dd-yyy") + "-screen-capture.png";

            if (fileDialog.ShowDialog() == true)
            {
                //try to save the bitmap from the main viewer
                try
                {
                    TouchScreenViewerControlWPF viewer = Parent.ChildrenOfType<TouchScreenViewerControlWPF>().FirstOrDefault();
                    // If there is no viewer or no bitmap yet, nothing is saved and no message is
                    // shown, even though the user already chose a file.
                    if (viewer != null && viewer.RawBitmap != null)
                    {
                        // Any exception thrown while finding the viewer or writing the file ends
                        // up in the catch, which raises the alert message.
                        viewer.RawBitmap.Save(fileDialog.FileName, ImageFormat.Png);
                    }
                }
                catch (Exception)
                {
                    //error... yikes
                    BackgroundWorker.Instance.TriggerAlertMessage(this, new AlertRaisedEventArgs("An error occurred saving the screen capture.\n\nPlease try again."));
                }
            }
        }
    }
}
