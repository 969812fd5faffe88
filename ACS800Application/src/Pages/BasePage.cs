using ACS800ViewModelLibrary;
using System.Windows.Controls;

namespace ACS800Application.Pages
{
    /// <summary>
    /// A page whose data context is its view model
    /// </summary>
    public class BasePage<VM> : Page where VM : BaseViewModel, new()
    {
        private VM _viewModel;

        public VM ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }

        /// <summary>
        /// Default constructor: the page gets a new view model
        /// </summary>
        public BasePage()
        {
            ViewModel = new VM();
        }

        /// <summary>
        /// Uses the view model given, or a new one when it is null
        /// </summary>
        public BasePage(VM specificViewModel)
        {
            ViewModel = specificViewModel ?? new VM();
        }
    }
}
