/*
 * Backs the system configuration page, combining the communication channel list with recent event
 * log entries. The runtime constructor sets the title, creates the channel list view model, which
 * loads channels itself, and loads the log entries; the design-time constructor does none of this,
 * leaving the title unset and both properties null.
 */
using ACS800Library.Models;
using ACS800Library.Services;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO.Ports;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class SystemConfigurationViewModel : BaseViewModel
    {
        private CommunicationChannelsListViewModel _communicationsChannelViewModel;
        private ObservableCollection<EventLogEntry> _logEntries;

        public SystemConfigurationViewModel(bool isDesignTime)
        {
        }

        public SystemConfigurationViewModel() {
            Titlevar = "System Configuration";
            _communicationsChannelViewModel = new CommunicationChannelsListViewModel();
            RefreshLogEntries();
        }

        public CommunicationChannelsListViewModel CommunicationsChannelViewModel
        {
            get
            {
                return _communicationsChannelViewModel;
            }
           
            set
            {
                if(_communicationsChannelViewModel == value)
                {
                    return;
                }
                _communicationsChannelViewModel = value;
                // Tell the UI to re-bind
                RaisePropertyChanged(() => CommunicationsChannelViewModel);
            }
        }

        public ObservableCollection<EventLogEntry> LogEntries
        {
            get
            {
                return _logEntries;
            }

            set
            {
                if (_logEntries == value)
                {
                    return;
                }
                _logEntries = value;
                // Tell the UI to re-bind
                RaisePropertyChanged(() => LogEntries);
            }
        }


        /// <summary>
        /// Loads entries from 30 days before now up to now, both in UTC, and assigns them through
        /// LogEntries so bound views are notified; for example, a call made at noon UTC covers from
        /// noon 30 days earlier.
        /// </summary>
        private void RefreshLogEntries()
        {
            LogEntries =
                new ObservableCollection<EventLogEntry>(
                    EventLogService.GetLogEntries(DateTime.UtcNow.AddDays(-30), DateTime.UtcNow, null));

        }

    }
}
