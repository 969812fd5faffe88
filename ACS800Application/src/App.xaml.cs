using ACS800Library.Services;
using ACS800ViewModelLibrary;
using System.Windows;

namespace ACS800Application
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Sets up the view models, checks the database and opens the main window
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            IoC.Setup();

            // The program still opens without a database, so the user sees what is missing.
            if (!DatabaseHealthService.VerifyDatabaseConfiguration())
            {
                MessageBox.Show("The ACS800 database is not available.\n\nPlease run ACS800DatabaseInitializer first.",
                    "ACS800", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
