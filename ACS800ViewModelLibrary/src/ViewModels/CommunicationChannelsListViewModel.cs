/*
 * Holds the list of stored communication channels and the form inputs for adding a new one.
 * ReloadChannels rebuilds the whole collection from CommunicationsChannelService, hooks each
 * child's PropertyChanged so a set-active or delete in any row triggers another full reload,
 * resets the background worker's channel and notifies the UI. AddChannel validates the inputs,
 * stores the channel, clears the inputs and reloads. Errors are shown as alert messages through
 * BackgroundWorker.
 */
using ACS800Library.CodeFiles;
using ACS800Library.Events;
using ACS800Library.Services;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class CommunicationChannelsListViewModel: BaseViewModel
    {
        private ObservableCollection<CommunicationChannelViewModel> _allCommunicationChannels;
        private string _userConfiguredCommunicationChannelPath;
        private string _userConfiguredCommunicationChannelName;

        /// <summary>
        /// Design-time constructor: no channels are loaded and AddChannelCommand stays null.
        /// </summary>
        public CommunicationChannelsListViewModel(bool isDesignTime)
        {
        }

        public CommunicationChannelsListViewModel()
        {
            ReloadChannels();
            AddChannelCommand = new RelayCommand(() => { AddChannel(); });
        }

        /// <summary>
        /// Any property change on any child reloads everything, which replaces the child instances
        /// with new ones built from stored data.
        /// </summary>
        private void channelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ReloadChannels();
        }

        private void ReloadChannels()
        {
            var communicationsChannelService = new CommunicationsChannelService();
            var channels = communicationsChannelService.GetAllCommunicationChannels();
            // The backing field is assigned directly, so the explicit notification at the end of
            // this method is what makes the UI rebind.
            _allCommunicationChannels = new ObservableCollection<CommunicationChannelViewModel>(channels.Select(c => new CommunicationChannelViewModel(c)));
            foreach (var channel in _allCommunicationChannels )
            {
                channel.PropertyChanged += channelPropertyChanged;
            }

            BackgroundWorker.Instance.ResetCommunicationChannel();
            RaisePropertyChanged(() => AllCommunicationChannels);
        }

        public RelayCommand AddChannelCommand { get; set; }

        public void AddChannel()
        {
            var communicationsChannelService = new CommunicationsChannelService();
            // The path must be non-empty and at least 6 characters long and the name non-empty;
            // for example a 5-character path is rejected with an alert before the service is
            // called.
            if (string.IsNullOrEmpty(UserConfiguredCommunicationChannelPath) || UserConfiguredCommunicationChannelPath.Length < 6 || string.IsNullOrEmpty(UserConfiguredCommunicationChannelName))
            {
                sendAlertMessage("Invalid address or name");
                return;
            }
            if (!communicationsChannelService.AddCommunicationChannel(UserConfiguredCommunicationChannelName, UserConfiguredCommunicationChannelPath))
            {
                sendAlertMessage("Error adding the channel");
                return;
            }

            // The input setters do not raise notifications, so after clearing them the changes are
            // announced explicitly to empty the form fields.
            UserConfiguredCommunicationChannelPath = string.Empty;
            UserConfiguredCommunicationChannelName = string.Empty;
            RaisePropertyChanged(() => UserConfiguredCommunicationChannelPath);
            RaisePropertyChanged(() => UserConfiguredCommunicationChannelName);
            ReloadChannels();
        }

        public ObservableCollection<CommunicationChannelViewModel> AllCommunicationChannels
        {
            get
            {
                return _allCommunicationChannels;
            }
            set
            {
                if (value == _allCommunicationChannels)
                {
                    return;
                }
                _allCommunicationChannels = value;
                RaisePropertyChanged(() => AllCommunicationChannels);
            }
        }

        public string UserConfiguredCommunicationChannelPath
        {
            get
            {
                return _userConfiguredCommunicationChannelPath;
            }
            set {
                _userConfiguredCommunicationChannelPath = value;
            }
        }

        public string UserConfiguredCommunicationChannelName
        {
            get
            {
                return _userConfiguredCommunicationChannelName;
            }
            set
            {
                _userConfiguredCommunicationChannelName = value;
            }
        }


        private void sendAlertMessage(string message)
        {
            BackgroundWorker.Instance.TriggerAlertMessage(this, new AlertRaisedEventArgs(message));
        }
    }
}
