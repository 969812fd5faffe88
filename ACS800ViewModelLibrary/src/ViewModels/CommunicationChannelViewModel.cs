/*
 * Wraps one stored communication channel for display and exposes commands to make it the default
 * or delete it. Both actions go through CommunicationsChannelService and then raise a change on
 * IsActive, which the owning list view model listens for to reload all channels. Refusals are
 * reported as alert messages through BackgroundWorker.
 */
using ACS800Library.CodeFiles;
using ACS800Library.Events;
using ACS800Library.Models;
using ACS800Library.Services;
using GalaSoft.MvvmLight.Command;
using System;
using System.IO.Ports;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class CommunicationChannelViewModel : BaseViewModel
    {
        private CommunicationChannel _channel;
        /// <summary>
        /// Design-time constructor: it leaves the channel null and the commands unset, so reading
        /// the display properties on such an instance fails.
        /// </summary>
        public CommunicationChannelViewModel(bool isDesignTime)
        {
        }

        public CommunicationChannelViewModel(CommunicationChannel channel)
        {
            _channel = channel;
            SetCommunicationChannelCommand = new RelayCommand(() => { SetCommunicationChannel(); });
            DeleteCommunicationChannelCommand = new RelayCommand(() => { DeleteCommunicationChannel(); });
        }

        public RelayCommand DeleteCommunicationChannelCommand { get; set; }


        public RelayCommand SetCommunicationChannelCommand { get; set; }

        public void SetCommunicationChannel()
        {
            CommunicationsChannelService communicationsChannelService = new CommunicationsChannelService();
            communicationsChannelService.SetDefaultCommunicationChannel(_channel.ChannelID);
            // The background worker is reset only after the new default has been stored.
            BackgroundWorker.Instance.ResetCommunicationChannel();
            RaisePropertyChanged(() => IsActive);
        }

        private void DeleteCommunicationChannel()
        {
            // The current default channel cannot be deleted; the user gets an alert and nothing is
            // changed.
            if (IsActive)
            {
                sendAlertMessage("Can't delete the active channel");
                return;
            }

            CommunicationsChannelService communicationsChannelService = new CommunicationsChannelService();
            communicationsChannelService.DeleteCommunicationChannel(_channel.ChannelID);
            RaisePropertyChanged(() => IsActive);

        }



        private void sendAlertMessage(string message)
        {
            BackgroundWorker.Instance.TriggerAlertMessage(this, new AlertRaisedEventArgs(message));
        }

        public string Name { get { return _channel.Name; } }
        public string FullPath { get { return _channel.FullPath; } }
        public bool IsActive { get { return _channel.IsDefault; } }

        public String ActiveButtonText
        {
            get
            {
                return _channel.IsDefault ? "Active" : "Set active";
            }
        }

        public bool AllowSetActive
        {
            get
            {
                return !_channel.IsDefault;
            }
        }
    }
}
