/*
 * Builds the data collection chart page for the shared BackgroundWorker's current device. The
 * constructor loads the device's active data points into a ChartDataPointListViewModel, each with
 * a color from a fixed eight-entry palette, and loads the full data point list with a placeholder
 * first entry for the picker. refreshMeasurements groups the latest measurements into one series
 * per active point and recomputes the chart axis settings; it runs at construction, after each
 * worker insert, on a span change and after every add or removal. Adding or removing a point saves
 * its status through DataPointService, renumbers and recolors the rest, and hands the saved active
 * list to the worker.
 */
using ACS800Library.CodeFiles;
using ACS800Library.Enums;
using ACS800Library.Events;
using ACS800Library.Models;
using ACS800Library.Services;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BackgroundWorker = ACS800Library.CodeFiles.BackgroundWorker;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class ChartPageViewModel : BaseViewModel
    {
        DataPoint _selectedDataPoint;
        List<DataPoint> _allDataPoints;
        ChartDataPointListViewModel _activeDataPointsListViewModel;
        ObservableCollection<DataPointMeasurementsViewModel> _measurementVMs;
        DataCollectionReadIntervalOption _readIntervalOption;
        ChartTimeSpanOption _timeSpanOption;
        ChartSettingsViewModel _chartSettingsViewModel;

        /// <summary>
        /// One color per chart slot, at indexes 0 to 7; the eight entries match the limit of eight
        /// active points enforced in AddDataPointToActiveDataPoints.
        /// </summary>
        string[] colors = new string[] { "#FFFF0000", "#FF0000FF", "#FF008000", "#FFFFA500", "#FFA52A2A", "#FFFF69B4", "#FFDAA520", "#FF00FFFF" };

        #region Constructors
        public ChartPageViewModel()
        {
            Titlevar = "Data Collection";
            DataPointService dataPointService = new DataPointService();

            _activeDataPointsListViewModel = new ChartDataPointListViewModel();

            BackgroundWorker backgroundWorker = BackgroundWorker.Instance;
            // Without a device nothing else is built: AddDataPointCommand, AllDataPoints,
            // MeasurementVMs, the chart settings and the read interval stay unset and no worker
            // event is attached, although the empty list view model already exists.
            if (backgroundWorker.CurrentDevice == null)
            {
                sendAlertMessage("Invalid device selection.\nPlease select a valid device using the System Configuration tab.");
                return;
            }

            // Ordered by stored IndexNumber so the list order matches the saved positions, and
            // each color is taken from that stored position.
            foreach (DataPoint dataPoint in dataPointService.GetAllActiveDataPoints(backgroundWorker.CurrentDevice.DeviceTypeID).OrderBy(a => a.IndexNumber))
            {
                ChartDataPointViewModel _chartDataPointViewModel = new ChartDataPointViewModel()
                {
                    DataPointID = dataPoint.DataPointID,
                    Name = dataPoint.Description,
                    DisplayColor = colors[dataPoint.IndexNumber],
                    IndexNumber = dataPoint.IndexNumber,
                    IsActive = true
                };
                // Attached after the initializer, so setting IsActive to true there raises nothing
                // to this handler.
                _chartDataPointViewModel.PropertyChanged += activeDataPoint_PropertyChanged;
                _activeDataPointsListViewModel.ActiveDataPoints.Add(_chartDataPointViewModel);
            }

            AllDataPoints = dataPointService.GetAllDataPoints(backgroundWorker.CurrentDevice.DeviceTypeID);
            // The entry with id 0 is a placeholder and the picker's starting selection;
            // AddDataPointToActiveDataPoints treats id 0 as nothing selected.
            AllDataPoints.Insert(0, new DataPoint { DataPointID = 0, Description = "Please select" });
            SelectedDataPoint = AllDataPoints.FirstOrDefault(d => d.DataPointID == 0);

            AddDataPointCommand = new RelayCommand(() => AddDataPointToActiveDataPoints());

            _measurementVMs = new ObservableCollection<DataPointMeasurementsViewModel>();

            _chartSettingsViewModel = new ChartSettingsViewModel(ChartTimeSpanOption.Minutes15);

            // The worker's interval in milliseconds becomes whole seconds, cast to the enum: 5000
            // ms gives the member with value 5, and the setter writes 5 × 1000 back to the worker.
            // If the result equals the field's current value, the setter does nothing.
            ReadIntervalOption = (DataCollectionReadIntervalOption)(backgroundWorker.TimerIntervalInMilliseconds / 1000);
            // Fills the series and chart settings once before the handler is attached, so the page
            // has data before the first insert.
            refreshMeasurements(null, null);
            // The worker is a singleton, so this handler stays until Cleanup detaches it.
            backgroundWorker.DataInsertCompletedEvent += refreshMeasurements;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Detaches from the shared worker when the page goes, so the worker neither keeps this
        /// view model nor refreshes it after each insert.
        /// </summary>
        public void Cleanup()
        {
            BackgroundWorker.Instance.DataInsertCompletedEvent -= refreshMeasurements;
        }

        private void refreshMeasurements(object sender, EventArgs e)
        {
            List<Measurement> allMeasurements = new MeasurementService().GetLatestMeasurements();

            List<DataPointMeasurementsViewModel> result = new List<DataPointMeasurementsViewModel>();
            // Builds one series per active point, in list order, with that point's color and name;
            // a point with no measurements gets an empty series.
            foreach (var dataPoint in _activeDataPointsListViewModel.ActiveDataPoints)
            {
                DataPointMeasurementsViewModel dataPointMeasurementsVM = new DataPointMeasurementsViewModel()
                {
                    DataPointID = dataPoint.DataPointID,
                    LineColor = dataPoint.DisplayColor,
                    Titlevar = dataPoint.Name,
                    Measurements = new ObservableCollection<Measurement>(allMeasurements.Where(m => m.DataPointID == dataPoint.DataPointID).ToList()),
                };
                result.Add(dataPointMeasurementsVM);
            }

            // With no measurements, the chart ends at the current UTC time.
            DateTime maxMeasurementDateTime = allMeasurements.Any() ? allMeasurements.Max(m => m.MeasurementDateTime) : DateTime.UtcNow;
            // Passes TimeSpanOption, which until the user picks one is the enum's default value,
            // Minutes15, the span the settings were created with.
            _chartSettingsViewModel.SetProperties(TimeSpanOption, maxMeasurementDateTime);

            // A new collection each time, so the setter always raises and bindings get the whole
            // set replaced.
            MeasurementVMs = new ObservableCollection<DataPointMeasurementsViewModel>(result);
        }

        #region AddDataPointCommand
        public RelayCommand AddDataPointCommand { get; set; }

        public void AddDataPointToActiveDataPoints()
        {
            if (SelectedDataPoint.DataPointID == 0)
            {
                sendAlertMessage("Please select a data point to add.");
                return;
            }
            else if (_activeDataPointsListViewModel.ActiveDataPoints.Any(dp => dp.DataPointID == SelectedDataPoint.DataPointID))
            {
                sendAlertMessage("The data point is already in the list.");
                return;
            }
            else
            {
                int _dataPointCount = _activeDataPointsListViewModel.ActiveDataPoints.Count;
                // Counts 0 to 7 pass, so eight is the most. The new point takes the current count
                // as both color slot and position, so with three present it gets colors[3] and
                // index 3.
                if (_dataPointCount > 7)
                {
                    sendAlertMessage("The maximum number of data points is eight.");
                    return;
                }

                ChartDataPointViewModel _chartDataPointViewModel = new ChartDataPointViewModel()
                {
                    DataPointID = SelectedDataPoint.DataPointID,
                    Name = SelectedDataPoint.Description,
                    DisplayColor = colors[_dataPointCount],
                    IndexNumber = _dataPointCount,
                    IsActive = true
                };
                // Uses the same subscription as the loaded points, so its removal command works
                // like theirs.
                _chartDataPointViewModel.PropertyChanged += activeDataPoint_PropertyChanged;
                _activeDataPointsListViewModel.ActiveDataPoints.Add(_chartDataPointViewModel);

                // Saved at the end position first; resetActiveDataPointColors then rewrites every
                // point's stored position to its list index.
                new DataPointService().SetDataPointStatus(_chartDataPointViewModel.DataPointID, _chartDataPointViewModel.IsActive, _chartDataPointViewModel.IndexNumber);
                resetActiveDataPointColors();
                // Must follow the save above, since the worker's list is reloaded from
                // DataPointService.
                setBackgroundWorkerActiveDataPointList();

                // Back to the placeholder, so the picker shows no selection for the next add.
                SelectedDataPoint = AllDataPoints.FirstOrDefault(d => d.DataPointID == 0);
            }

            // Raised on every path, including the rejected ones.
            RaisePropertyChanged(() => ActiveDataPointsListViewModel);
        }

        /// <summary>
        /// Renumbers stored positions and colors by list order, then refreshes the series so their
        /// colors match. After removing the middle of three points, the remaining two get positions
        /// 0 and 1 and colors[0] and colors[1]. The IndexNumber on each view model is not changed
        /// here.
        /// </summary>
        private void resetActiveDataPointColors()
        {
            DataPointService dataPointService = new DataPointService();

            for (int i = 0; i < _activeDataPointsListViewModel.ActiveDataPoints.Count; i++)
            {
                dataPointService.SetDataPointStatus(_activeDataPointsListViewModel.ActiveDataPoints[i].DataPointID, true, i);
                // This raises DisplayColor on the item; activeDataPoint_PropertyChanged ignores it
                // because it acts only on IsActive.
                _activeDataPointsListViewModel.ActiveDataPoints[i].DisplayColor = colors[i];
            }

            RaisePropertyChanged(() => ActiveDataPointsListViewModel);
            refreshMeasurements(null, null);
        }
        #endregion
        #endregion

        #region Property Bindings
        public DataPoint SelectedDataPoint
        {
            get => _selectedDataPoint;
            set
            {
                if (_selectedDataPoint == value)
                    return;

                _selectedDataPoint = value;
                RaisePropertyChanged(() => SelectedDataPoint);
            }
        }

        public List<DataPoint> AllDataPoints
        {
            get => _allDataPoints;
            set
            {
                if (_allDataPoints == value)
                    return;

                _allDataPoints = value;
                RaisePropertyChanged(() => AllDataPoints);
            }
        }

        public ChartDataPointListViewModel ActiveDataPointsListViewModel
        {
            get => _activeDataPointsListViewModel;
            set
            {
                if (_activeDataPointsListViewModel == value)
                    return;

                _activeDataPointsListViewModel = value;

                // The constructor writes the field directly, so this handler is attached only when
                // a list view model is assigned through this setter.
                _activeDataPointsListViewModel.PropertyChanged += activeDataPointsListViewModel_PropertyChanged;
                RaisePropertyChanged(() => ActiveDataPointsListViewModel);
            }
        }

        public ObservableCollection<DataPointMeasurementsViewModel> MeasurementVMs
        {
            get => _measurementVMs;
            set
            {
                if (_measurementVMs == value)
                { return; }

                _measurementVMs = value;
                RaisePropertyChanged(() => MeasurementVMs);
            }
        }

        public DataCollectionReadIntervalOption ReadIntervalOption
        {
            get => _readIntervalOption;
            set
            {
                if (_readIntervalOption == value)
                { return; }

                _readIntervalOption = value;
                // The enum value is in seconds and the worker takes milliseconds, so 10 becomes
                // 10000.
                BackgroundWorker.Instance.TimerIntervalInMilliseconds = (int)_readIntervalOption * 1000;

                RaisePropertyChanged(() => ReadIntervalOption);
            }
        }

        public ChartTimeSpanOption TimeSpanOption
        {
            get => _timeSpanOption;
            set
            {
                if (_timeSpanOption == value)
                { return; }

                _timeSpanOption = value ;
                // The field is updated before the refresh, so the refresh passes this new span to
                // the chart settings.
                refreshMeasurements(null, null);

                RaisePropertyChanged(() => TimeSpanOption);
            }
        }

        public ChartSettingsViewModel ChartSettingsViewModel
        {
            get => _chartSettingsViewModel;
            set
            {
                if (_chartSettingsViewModel == value)
                { return; }

                _chartSettingsViewModel = value;
                RaisePropertyChanged(() => ChartSettingsViewModel);
            }
        }

        #endregion

        #region Event Handlers
        private void activeDataPointsListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) => RaisePropertyChanged(() => ActiveDataPointsListViewModel);

        void activeDataPoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ChartDataPointViewModel _chartDataPointViewModel = sender as ChartDataPointViewModel;
            if (_chartDataPointViewModel == null)
                return;

            // While an item is in the list and subscribed, its IsActive is true, and the setter
            // raises only on a change, so this event means it was set to false.
            if (e.PropertyName == "IsActive")
            {
                ActiveDataPointsListViewModel.ActiveDataPoints.Remove(_chartDataPointViewModel);
                // Detached so the removed item no longer reaches this page.
                _chartDataPointViewModel.PropertyChanged -= activeDataPoint_PropertyChanged;
                // Saved as inactive with position -1 before the rest are renumbered.
                new DataPointService().SetDataPointStatus(_chartDataPointViewModel.DataPointID, false, -1);

                resetActiveDataPointColors();
                setBackgroundWorkerActiveDataPointList();
                RaisePropertyChanged(() => ActiveDataPointsListViewModel);
            }
        }
        #endregion

        #region Helpers
        private void setBackgroundWorkerActiveDataPointList()
        {
            DataPointService dataPointService = new DataPointService();

            BackgroundWorker backgroundWorker = BackgroundWorker.Instance;
            // Reloaded from DataPointService, so the worker gets the active set as just saved
            // rather than the in-memory list.
            backgroundWorker.ActiveDataPoints = dataPointService.GetAllActiveDataPoints(backgroundWorker.CurrentDevice.DeviceTypeID);
        }

        private void sendAlertMessage(string message)
        {
            // Alerts are raised through the worker's event with this view model as sender, rather
            // than shown by this class.
            BackgroundWorker.Instance.TriggerAlertMessage(this, new AlertRaisedEventArgs(message));
        }
        #endregion
    }
}
