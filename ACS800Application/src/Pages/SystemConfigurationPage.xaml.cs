using ACS800ViewModelLibrary.ViewModels;

namespace ACS800Application.Pages
{
    /// <summary>
    /// Interaction logic for SystemConfigurationPage.xaml
    /// </summary>
    public partial class SystemConfigurationPage : BasePage<SystemConfigurationViewModel>
    {
        /// <summary>
        /// Specific constructor for the class (attaches specific view model)
        /// </summary>
        public SystemConfigurationPage(SystemConfigurationViewModel specificViewModel)
            : base(specificViewModel)
        {
            InitializeComponent();
        }
    }
}
