/*
 * Draws the measurement lines of the chart view model on a canvas by hand, one coloured polyline
 * per data point. DrawChart runs again when the view model reports a new MeasurementVMs, after
 * being queued to the UI thread, and also when the canvas is resized. Each run clears the canvas
 * and maps the settings' time window to x and the range of values inside that window to y. It then
 * draws the axes, the value and time labels, and the lines.
 */
using ACS800Library.Enums;
using ACS800Library.Models;
using ACS800ViewModelLibrary.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ACS800Application.Pages
{
    /// <summary>
    /// Interaction logic for ChartPage.xaml: the chart is drawn on a canvas, one line per data point
    /// </summary>
    public partial class ChartPage : BasePage<ChartPageViewModel>
    {
        /// <summary>
        /// Room kept at the left for the value labels; half of it is kept at the bottom for the
        /// time labels. A canvas not larger than this in both directions is left empty.
        /// </summary>
        private const double AxisMargin = 56;

        /// <summary>
        /// Specific constructor for the class (attaches specific view model)
        /// </summary>
        public ChartPage(ChartPageViewModel specificViewModel)
            : base(specificViewModel)
        {
            InitializeComponent();
            readIntervalOptions.ItemsSource = Enum.GetValues(typeof(DataCollectionReadIntervalOption));
            timeSpanOptions.ItemsSource = Enum.GetValues(typeof(ChartTimeSpanOption));

            // The lines are rebuilt after each insert, on the worker's thread.
            ViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ChartPageViewModel.MeasurementVMs))
                {
                    // Canvas children may only be changed on the UI thread, so the redraw is
                    // queued rather than run here.
                    Dispatcher.BeginInvoke(new Action(DrawChart));
                }
            };
            chartCanvas.SizeChanged += (sender, e) => DrawChart();
            // Each visit builds a new page and view model, so the old one stops refreshing.
            Unloaded += (sender, e) => ViewModel.Cleanup();
        }

        /// <summary>
        /// Draws the time axis from MinimumChartTick to MaximumChartTick, labelled every MajorStep
        /// MajorStepUnit, and each data point's measurements as a line in its colour
        /// </summary>
        private void DrawChart()
        {
            // Clearing comes before the checks, so an early return leaves an empty canvas rather
            // than a stale chart.
            chartCanvas.Children.Clear();
            ChartSettingsViewModel settings = ViewModel.ChartSettingsViewModel;
            if (settings == null || ViewModel.MeasurementVMs == null || chartCanvas.ActualWidth <= AxisMargin || chartCanvas.ActualHeight <= AxisMargin)
            {
                return;
            }

            DateTime from = settings.MinimumChartTick;
            DateTime to = settings.MaximumChartTick;
            double width = chartCanvas.ActualWidth - AxisMargin;
            double height = chartCanvas.ActualHeight - AxisMargin / 2;
            // An empty or reversed window would divide by zero or a negative span in x.
            if (to <= from)
            {
                return;
            }

            var shown = ViewModel.MeasurementVMs.SelectMany(line => line.Measurements)
                .Where(m => m.MeasurementDateTime >= from && m.MeasurementDateTime <= to).ToList();
            // With nothing in the window the scale is 0 to 1. Equal values, for example all 5,
            // give 5 to 6, which puts the line on the time axis.
            decimal minimum = shown.Any() ? shown.Min(m => m.Value) : 0;
            decimal maximum = shown.Any() ? shown.Max(m => m.Value) : 1;
            if (maximum == minimum)
            {
                maximum = minimum + 1;
            }

            // For example, with a window of 10:00 to 11:00 and a width of 600, 10:30 maps to 56 +
            // 300 = 356.
            Func<DateTime, double> x = time => AxisMargin + (time - from).Ticks * width / (to - from).Ticks;
            // The maximum maps to 0 at the top and the minimum maps to height, so larger values
            // sit higher.
            Func<decimal, double> y = value => (double)((maximum - value) / (maximum - minimum)) * height;

            chartCanvas.Children.Add(new Line { X1 = AxisMargin, Y1 = 0, X2 = AxisMargin, Y2 = height, Stroke = Brushes.Gray });
            chartCanvas.Children.Add(new Line { X1 = AxisMargin, Y1 = height, X2 = AxisMargin + width, Y2 = height, Stroke = Brushes.Gray });
            AddLabel(maximum.ToString("0.##"), 0, 0);
            AddLabel(minimum.ToString("0.##"), 0, height - 16);

            // Any unit other than Hour counts as minutes; MajorStep must be above zero for the
            // modulo below.
            TimeSpan step = settings.MajorStepUnit == TimeInterval.Hour
                ? TimeSpan.FromHours(settings.MajorStep)
                : TimeSpan.FromMinutes(settings.MajorStep);
            // The first tick is the next multiple of step after from. For example, from 10:07 with
            // a 15-minute step gives 10:15, and from exactly 10:15 gives 10:30.
            for (DateTime tick = new DateTime(from.Ticks - from.Ticks % step.Ticks + step.Ticks, from.Kind); tick <= to; tick += step)
            {
                chartCanvas.Children.Add(new Line { X1 = x(tick), Y1 = 0, X2 = x(tick), Y2 = height + 4, Stroke = Brushes.LightGray });
                // The shift of 16 roughly centres the label under its tick.
                AddLabel(tick.ToString(settings.LabelFormat), x(tick) - 16, height + 6);
            }

            foreach (DataPointMeasurementsViewModel line in ViewModel.MeasurementVMs)
            {
                // LineColor must be text that ColorConverter can parse, such as a colour name or a
                // hex form; otherwise the cast or the conversion fails.
                var polyline = new Polyline
                {
                    Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(line.LineColor)),
                    StrokeThickness = 2
                };
                // Points are joined in the order of Measurements, not sorted by time.
                foreach (Measurement measurement in line.Measurements.Where(m => m.MeasurementDateTime >= from && m.MeasurementDateTime <= to))
                {
                    polyline.Points.Add(new Point(x(measurement.MeasurementDateTime), y(measurement.Value)));
                }
                chartCanvas.Children.Add(polyline);
            }
        }

        private void AddLabel(string text, double left, double top)
        {
            var label = new TextBlock { Text = text, FontSize = 11, Foreground = Brushes.DimGray };
            Canvas.SetLeft(label, left);
            Canvas.SetTop(label, top);
            chartCanvas.Children.Add(label);
        }
    }
}
