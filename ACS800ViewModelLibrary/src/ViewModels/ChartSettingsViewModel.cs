/*
 * Turns a chart time span and an end time into axis settings for a time-based chart: the visible
 * range, the major step size and unit, the label spacing and format, and whether points are drawn.
 * SetProperties applies a span and end time and picks the step settings for that span;
 * ChartPageViewModel calls it on every measurement refresh. The end of the range is the stored
 * maximum or, when none is set, the current local time at each read. The start is recomputed from
 * the end and the span each time it is read.
 */
using ACS800Library.Enums;
using GalaSoft.MvvmLight;
using System;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class ChartSettingsViewModel : ObservableObject
    {
        bool _showPoints;

        ChartTimeSpanOption _measurementTimeSpan;
        DateTime? _maximumChartTick; 
        DateTime? _minimumChartTick;

        TimeInterval _majorStepUnit;
        int _majorStep;
        int _labelInterval;
        string _labelFormat;

        /// <summary>
        /// Stores both ticks, though the stored minimum is replaced whenever MinimumChartTick is
        /// read for one of the four spans; SetProperties then writes the same maximum again.
        /// </summary>
        public ChartSettingsViewModel(ChartTimeSpanOption chartTimeSpan, DateTime? minimumChartTick = null, DateTime? maximumChartTick = null)
        {
            _minimumChartTick = minimumChartTick;
            _maximumChartTick = maximumChartTick;
            SetProperties(chartTimeSpan, maximumChartTick);
        }

        /// <summary>
        /// Leaves the maximum unset, so the range ends at the current time when read.
        /// </summary>
        public ChartSettingsViewModel(ChartTimeSpanOption chartTimeSpan)
        {
            SetProperties(chartTimeSpan);
        }

        #region Methods

        public void SetProperties(ChartTimeSpanOption chartTimeSpan, DateTime? maximumChartTick = null)
        {
            MeasurementTimeSpan = chartTimeSpan;
            // Overwritten on every call, so a call without maximumChartTick clears any earlier
            // maximum and the range then ends at now.
            _maximumChartTick = maximumChartTick;

            // Raised here as well because the MeasurementTimeSpan setter skips notification when
            // the span is unchanged, while the maximum may still have moved.
            RaisePropertyChanged(() => MaximumChartTick);
            RaisePropertyChanged(() => MinimumChartTick);

            // Each step size gives a handful of major ticks per span: 15 minutes in 3-minute steps
            // is 5 intervals, 1 hour in 10-minute steps is 6, 4 hours in 45-minute steps is about
            // 5.3, and 24 hours in 4-hour steps is 6. Any other span value leaves the step
            // settings as they were.
            switch (MeasurementTimeSpan)
            {
                // ShowPoints is not set for this span, so it keeps its previous value.
                case ChartTimeSpanOption.Minutes15:
                    MajorStepUnit = TimeInterval.Minute;
                    MajorStep = 3;
                    LabelInterval = 1;
                    LabelFormat = "HH:mm";
                    break;

                case ChartTimeSpanOption.Hours1:
                    MajorStepUnit = TimeInterval.Minute;
                    MajorStep = 10;
                    LabelInterval = 1;
                    LabelFormat = "HH:mm";
                    ShowPoints = false;
                    break;

                case ChartTimeSpanOption.Hours4:
                    MajorStepUnit = TimeInterval.Minute;
                    MajorStep = 45;
                    LabelInterval = 1;
                    LabelFormat = "HH:mm";
                    ShowPoints = false;
                    break;

                case ChartTimeSpanOption.Hours24:
                    MajorStepUnit = TimeInterval.Hour;
                    MajorStep = 4;
                    LabelInterval = 1;
                    LabelFormat = "HH:mm";
                    ShowPoints = false;
                    break;
            }
        }
        #endregion

        #region Properties

        public bool ShowPoints
        {
            get => _showPoints;
            set
            {
                if (_showPoints == value)
                { return; }

                _showPoints = value;
                RaisePropertyChanged(() => ShowPoints);
            }
        }

        public ChartTimeSpanOption MeasurementTimeSpan
        {
            get => _measurementTimeSpan;
            set
            {
                if (_measurementTimeSpan == value)
                { return; }

                _measurementTimeSpan = value;
                RaisePropertyChanged(() => MeasurementTimeSpan);
                // Notifies ShowPoints and the derived range together with the span, since the
                // range is computed from it.
                RaisePropertyChanged(() => ShowPoints);
                RaisePropertyChanged(() => MaximumChartTick);
                RaisePropertyChanged(() => MinimumChartTick);
            }
        }

        public DateTime MaximumChartTick
        {
            get
            {
                if (_maximumChartTick.HasValue)
                {
                    return _maximumChartTick.Value;
                }

                // Read at each access, so without a stored maximum the range keeps moving with the
                // local clock.
                return DateTime.Now;
            }
        }

        public DateTime MinimumChartTick
        {
            get
            {
                // Recomputed on every read as one span before MaximumChartTick, which is now when
                // no maximum is set. Hours4 with a maximum of 12:00 gives 08:00.
                switch (MeasurementTimeSpan)
                {
                    case ChartTimeSpanOption.Minutes15:
                        _minimumChartTick = MaximumChartTick.AddMinutes(-15);
                        break;
                    case ChartTimeSpanOption.Hours1:
                        _minimumChartTick = MaximumChartTick.AddHours(-1);
                        break;
                    case ChartTimeSpanOption.Hours4:
                        _minimumChartTick = MaximumChartTick.AddHours(-4);
                        break;
                    case ChartTimeSpanOption.Hours24:
                        _minimumChartTick = MaximumChartTick.AddDays(-1);
                        break;
                }

                // For a span outside the four cases, the stored minimum is returned as is, which
                // needs a value or .Value throws InvalidOperationException.
                return _minimumChartTick.Value;
            }
        }

        public TimeInterval MajorStepUnit
        {
            get => _majorStepUnit;
            set
            {
                if (_majorStepUnit == value)
                { return; }

                _majorStepUnit = value;
                RaisePropertyChanged(() => MajorStepUnit);
            }
        }

        public int MajorStep
        {
            get => _majorStep;
            set
            {
                if (_majorStep == value)
                { return; }

                _majorStep = value;
                RaisePropertyChanged(() => MajorStep);
            }
        }

        public int LabelInterval
        {
            get => _labelInterval;
            set
            {
                if (_labelInterval == value)
                { return; }

                // Values below 1 are stored as 1, so setting 0 or -3 gives 1. The equality check
                // runs on the raw value, so setting 0 when 1 is stored still raises the
                // notification.
                _labelInterval = value < 1 ? 1 : value;
                RaisePropertyChanged(() => LabelInterval);
            }
        }

        public string LabelFormat
        {
            get => _labelFormat;
            set
            {
                if (_labelFormat == value)
                { return; }

                _labelFormat = value;
                RaisePropertyChanged(() => LabelFormat);
            }
        }
        #endregion
    }
}
