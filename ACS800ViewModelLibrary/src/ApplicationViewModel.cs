/*
 * Keeps the application-wide navigation and UI state: which ApplicationPage is shown, the optional
 * view model for it, whether the side menu is open, whether control is unlocked, and the page to
 * return to after the chart page. Commands wired in the constructor call private methods that
 * change these properties. Each property raises change notification only when its value really
 * changes, except CurrentPage. Data logging is switched by writing the flag through to the shared
 * BackgroundWorker singleton, and the toggle text follows that flag. Navigation goes through
 * GoToPage, which records the previous page, closes the menu and then swaps view model and page.
 */
using ACS800Library.CodeFiles;
using ACS800Library.Enums;
using GalaSoft.MvvmLight.Command;
using System;
using System.Configuration;

namespace ACS800ViewModelLibrary
{
    public class ApplicationViewModel : BaseViewModel
    {
        bool _isBackgroundWorkerTimerEnabled;
        bool _isControlUnlocked;
        bool _sideMenuVisible;
        string _previousPage;
        ApplicationPage _currentPage;
        BaseViewModel _currentPageViewModel;

        public ApplicationViewModel()
        {
            // Starts on RemoteViewer with no page view model; the field is written directly, so no
            // change event is raised during construction.
            _currentPage = ApplicationPage.RemoteViewer; 
            OpenSideMenuCommand = new RelayCommand(() => OpenSideMenu());
            CloseSideMenuCommand = new RelayCommand(() => CloseSideMenu());
            // The command parameter is the page name as a string, for example "ChartPage", which
            // GoToApplicationPage parses.
            GoToApplicationPageCommand = new RelayCommand<string>((param) => GoToApplicationPage(param));
            ToggleBackgroundWorkerTimerIsEnabledCommand = new RelayCommand(() => ToggleBackgroundWorkerTimerIsEnabled());
        }

        #region Command Support

        #region Open Side Menu
        public RelayCommand OpenSideMenuCommand { get; set; }

        private void OpenSideMenu()
        {
            SideMenuVisible = true;
        }
        #endregion

        #region Close Side Menu
        public RelayCommand CloseSideMenuCommand { get; set; }

        private void CloseSideMenu()
        {
            SideMenuVisible = false;
        }
        #endregion

        #region ToggleBackgroundWorkerTimerIsEnabledCommand
        public RelayCommand ToggleBackgroundWorkerTimerIsEnabledCommand { get; set; }

        /// <summary>
        /// Flips the flag through the property setter, so the worker is updated and both the flag
        /// and its display text are notified.
        /// </summary>
        private void ToggleBackgroundWorkerTimerIsEnabled() => IsBackgroundWorkerTimerEnabled = !IsBackgroundWorkerTimerEnabled;
        #endregion

        #region Go To Page
        public RelayCommand<string> GoToApplicationPageCommand { get; set; }

        private void GoToApplicationPage(string pageString)
        {
            // Names that don't parse to an ApplicationPage member are ignored: there is no
            // navigation and the menu stays as it is.
            if (Enum.TryParse(pageString, out ApplicationPage page))
            {
                // Choosing the page already shown only closes the side menu, so the page's view
                // model is kept and the previous page isn't overwritten.
                if (page != CurrentPage)
                {
                    GoToPage(page);
                } 
                else 
                { 
                    SideMenuVisible = false; 
                }
            }
        }
        #endregion
        #endregion

        #region Data Bindings
        /// <summary>
        /// Read from app settings on each access; the AppSettings indexer gives null when the key
        /// is absent.
        /// </summary>
        public string CurrentConfigurationName => ConfigurationManager.AppSettings["CurrentConfigurationName"];

        /// <summary>
        /// Follows the backing field, so it changes only after the setter has updated it and raised
        /// the second notification below.
        /// </summary>
        public string BackgroundWorkerTimerDisplayText => _isBackgroundWorkerTimerEnabled ? "Stop data logging" : "Start data logging" ;

        public bool IsBackgroundWorkerTimerEnabled
        {
            get => _isBackgroundWorkerTimerEnabled;
            set
            {
                if (_isBackgroundWorkerTimerEnabled == value)
                { return; }

                // The worker's timer is set first and the field and notifications follow, so the
                // flag reports the new state only after the worker has been switched.
                BackgroundWorker.Instance.IsReadTimerEnabled = value;
                _isBackgroundWorkerTimerEnabled = value;

                RaisePropertyChanged(() => IsBackgroundWorkerTimerEnabled);
                RaisePropertyChanged(() => BackgroundWorkerTimerDisplayText);
            }
        }

        public bool IsControlUnlocked
        {
            get => _isControlUnlocked;
            set
            {
                if (_isControlUnlocked == value)
                { return; }

                _isControlUnlocked = value;

                RaisePropertyChanged(() => IsControlUnlocked);
            }
        }

        public bool SideMenuVisible
        {
            get => _sideMenuVisible;
            set
            {
                if (_sideMenuVisible == value)
                { return; }

                _sideMenuVisible = value;

                RaisePropertyChanged(() => SideMenuVisible);
            }
        }

        public string PreviousPage
        {
            get => _previousPage;
            set
            {
                if (_previousPage == value)
                { return; }

                _previousPage = value;

                RaisePropertyChanged(() => PreviousPage);
            }
        }

        public string PreviousPageDescription
        {
            get
            {
                // Null when no previous page is recorded, which gives an empty description.
                if (PreviousPageApplicationPage != null)
                {
                    return ((ApplicationPage)PreviousPageApplicationPage).DescriptionAttr();
                }
                else
                {
                    return string.Empty;  
                }
            }
        }

        public ApplicationPage? PreviousPageApplicationPage
        {
            get
            {
                // A null or empty name means there is no page to go back to. Enum.Parse throws
                // ArgumentException for a name that isn't an ApplicationPage member; GoToPage only
                // stores ToString() of a page, which parses back.
                if (!string.IsNullOrEmpty(_previousPage))
                {
                    return (ApplicationPage)Enum.Parse(typeof(ApplicationPage), _previousPage);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// There is no equality check here, so assigning the same page still raises a change
        /// notification.
        /// </summary>
        public ApplicationPage CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                RaisePropertyChanged(() => CurrentPage);
            }
        }

        public BaseViewModel CurrentPageViewModel
        {
            get => _currentPageViewModel;
            set
            {
                if (_currentPageViewModel == value)
                {
                    return;
                }

                _currentPageViewModel = value;

                RaisePropertyChanged(() => CurrentPageViewModel);
            }
        }
        #endregion

        #region Methods
        public void GoToPage(ApplicationPage page, BaseViewModel viewModel = null)
        {
            // The previous page is kept only on the way into ChartPage, and any other navigation
            // clears it. Going from RemoteViewer to ChartPage stores "RemoteViewer"; a later move
            // to another page sets it to null. The field is written directly, so no PreviousPage
            // or PreviousPageDescription notification is raised here.
            _previousPage = page == ApplicationPage.ChartPage ? _currentPage.ToString() : null;
            CloseSideMenu();
            // A null view model is allowed and is the default. It is set before CurrentPage, so it
            // is already in place when the page change is announced.
            CurrentPageViewModel = viewModel;
            CurrentPage = page;
        }
        #endregion
    }
}
