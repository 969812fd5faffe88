/*
 * Tests three parts of the view-model layer through the same objects the application uses: page
 * navigation on the shared application view model, the time window and axis steps chosen by the
 * chart settings, and the alerts raised when channel and chart-point input is refused. The alert
 * tests subscribe a list to the shared worker's alert event and compare the recorded messages in
 * the order they were raised.
 */
using System;
using System.Collections.Generic;
using ACS800Library.CodeFiles;
using ACS800Library.Enums;
using ACS800Library.Events;
using ACS800Library.Models;
using ACS800ViewModelLibrary;
using ACS800ViewModelLibrary.ViewModels;
using Xunit;

namespace ACS800.Tests
{
    public class ApplicationViewModelTests
    {
        [Fact]
        public void NavigatesBetweenPagesAndRemembersThePageBeforeTheChart()
        {
            // Setup has to run before the container's application is read, and the second read
            // must return the same instance.
            IoC.Setup();
            ApplicationViewModel application = IoC.Application;
            Assert.Same(application, IoC.Application);
            Assert.Equal(ApplicationPage.RemoteViewer, application.CurrentPage);

            application.OpenSideMenuCommand.Execute(null);
            Assert.True(application.SideMenuVisible);
            application.GoToApplicationPageCommand.Execute("SystemConfigurationPage");
            Assert.Equal(ApplicationPage.SystemConfigurationPage, application.CurrentPage);
            Assert.False(application.SideMenuVisible);

            // the page already shown only closes the menu and keeps its view model
            var pageViewModel = new ExportDataPageViewModel();
            application.CurrentPageViewModel = pageViewModel;
            application.OpenSideMenuCommand.Execute(null);
            application.GoToApplicationPageCommand.Execute("SystemConfigurationPage");
            Assert.False(application.SideMenuVisible);
            Assert.Same(pageViewModel, application.CurrentPageViewModel);

            // a name that is no page changes nothing
            application.OpenSideMenuCommand.Execute(null);
            application.GoToApplicationPageCommand.Execute("NoSuchPage");
            Assert.True(application.SideMenuVisible);
            Assert.Equal(ApplicationPage.SystemConfigurationPage, application.CurrentPage);

            // Going to the chart records the page it was opened from (System Configuration here)
            // with its readable description, and leaves no page view model set.
            application.GoToApplicationPageCommand.Execute("ChartPage");
            Assert.Equal(ApplicationPage.ChartPage, application.CurrentPage);
            Assert.Equal(ApplicationPage.SystemConfigurationPage, application.PreviousPageApplicationPage);
            Assert.Equal("System Configuration", application.PreviousPageDescription);
            Assert.Null(application.CurrentPageViewModel);

            // Leaving the chart for any other page clears the remembered page to null and its
            // description to an empty string.
            application.CloseSideMenuCommand.Execute(null);
            application.GoToApplicationPageCommand.Execute("ExportDataPage");
            Assert.Null(application.PreviousPageApplicationPage);
            Assert.Equal(string.Empty, application.PreviousPageDescription);
        }
    }

    public class ChartSettingsViewModelTests
    {
        /// <summary>
        /// Each row gives a span, the axis unit, the step and the window in minutes; for Hours4 the
        /// labels fall every 45 minutes and the minimum tick is 240 minutes before the last
        /// measurement.
        /// </summary>
        [Theory]
        [InlineData(ChartTimeSpanOption.Minutes15, TimeInterval.Minute, 3, 15)]
        [InlineData(ChartTimeSpanOption.Hours1, TimeInterval.Minute, 10, 60)]
        [InlineData(ChartTimeSpanOption.Hours4, TimeInterval.Minute, 45, 240)]
        [InlineData(ChartTimeSpanOption.Hours24, TimeInterval.Hour, 4, 1440)]
        public void EachTimeSpanSetsItsStepsAndWindow(ChartTimeSpanOption span, TimeInterval unit, int step, int minutes)
        {
            var lastMeasurement = new DateTime(2026, 12, 13, 9, 30, 0);
            var settings = new ChartSettingsViewModel(ChartTimeSpanOption.Minutes15);
            settings.SetProperties(span, lastMeasurement);

            Assert.Equal(unit, settings.MajorStepUnit);
            Assert.Equal(step, settings.MajorStep);
            Assert.Equal("HH:mm", settings.LabelFormat);
            Assert.Equal(lastMeasurement, settings.MaximumChartTick);
            Assert.Equal(lastMeasurement.AddMinutes(-minutes), settings.MinimumChartTick);
            // The three-argument constructor, given null for its middle argument, must produce the
            // same minimum tick as SetProperties.
            Assert.Equal(settings.MinimumChartTick, new ChartSettingsViewModel(span, null, lastMeasurement).MinimumChartTick);
        }
    }

    // The checks that stop before any data call raise their alert through the shared worker.
    public class ValidationAlertTests
    {
        /// <summary>
        /// Messages are appended in the order the worker raises them, and only those raised after
        /// this subscription are recorded.
        /// </summary>
        static List<string> RecordAlerts()
        {
            var alerts = new List<string>();
            BackgroundWorker.AlertMessageEventHandler handler = (sender, e) => alerts.Add(e.Message);
            BackgroundWorker.Instance.AlertRaisedEvent += handler;
            return alerts;
        }

        [Fact]
        public void AddingAChannelNeedsAnAddressAndAName()
        {
            List<string> alerts = RecordAlerts();
            var channels = new CommunicationChannelsListViewModel(true);

            // The address "10.0" is refused even though a name is set, and then a valid-looking
            // address is refused because the name is empty; both attempts give the same message.
            channels.UserConfiguredCommunicationChannelName = "Drive 2";
            channels.UserConfiguredCommunicationChannelPath = "10.0";
            channels.AddChannel();
            channels.UserConfiguredCommunicationChannelPath = "192.168.1.20";
            channels.UserConfiguredCommunicationChannelName = "";
            channels.AddChannel();

            Assert.Equal(new[] { "Invalid address or name", "Invalid address or name" }, alerts);
        }

        [Fact]
        public void ChartPageRefusesThePlaceholderADuplicateAndANinthPoint()
        {
            List<string> alerts = RecordAlerts();
            var chart = new ChartPageViewModel();
            // Building the chart page with no device selected raises this alert first, which is
            // why the later checks start at index 1.
            Assert.Equal("Invalid device selection.\nPlease select a valid device using the System Configuration tab.", alerts[0]);

            // A point with ID 0 stands for the "Please select" entry and is refused.
            chart.SelectedDataPoint = new DataPoint { DataPointID = 0, Description = "Please select" };
            chart.AddDataPointToActiveDataPoints();
            // Eight points are added straight to the collection so that the add method's own
            // checks are not run while filling it.
            for (int id = 1; id <= 8; id++)
            {
                chart.ActiveDataPointsListViewModel.ActiveDataPoints.Add(new ChartDataPointViewModel { DataPointID = id });
            }
            // ID 3 is already among the eight points, so it is refused as a duplicate, and ID 9 is
            // refused because the list is full.
            chart.SelectedDataPoint = new DataPoint { DataPointID = 3 };
            chart.AddDataPointToActiveDataPoints();
            chart.SelectedDataPoint = new DataPoint { DataPointID = 9 };
            chart.AddDataPointToActiveDataPoints();

            Assert.Equal(new[] { "Please select a data point to add.", "The data point is already in the list.", "The maximum number of data points is eight." },
                alerts.GetRange(1, 3));
        }
    }
}
