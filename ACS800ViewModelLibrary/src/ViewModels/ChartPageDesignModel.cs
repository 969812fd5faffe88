/*
 * Supplies a single, pre-filled chart page view model for design-time use. On first access
 * Instance builds it, adds a sample active data point when none exist, loads the data points from
 * DataPointService, puts a placeholder entry on top and selects it, then sets 24-hour chart
 * settings.
 */
using ACS800Library.Enums;
using ACS800Library.Models;
using ACS800Library.Services;
using System.Linq;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class ChartPageDesignModel : ChartPageViewModel
    {
        private static ChartPageDesignModel instance;
        public static ChartPageDesignModel Instance
        {
            get {
                if (instance == null)
                {
                    instance = new ChartPageDesignModel();
                    // The sample point is added only when the list starts empty, so the design
                    // surface has at least one entry to render.
                    if (instance.ActiveDataPointsListViewModel.ActiveDataPoints == null || !instance.ActiveDataPointsListViewModel.ActiveDataPoints.Any())
                    {
                        var newItem = new ChartDataPointViewModel() { Name = "Some name", DisplayColor = "#FFFF0000", IsActive = true, DataPointID = 1 };
                        instance.ActiveDataPointsListViewModel.ActiveDataPoints.Add(newItem);
                    }
                    instance.SelectedDataPoint = new DataPoint() { DataPointID = 1, Description = "Some long name here" };
                    DataPointService dataPointService = new DataPointService();
                    instance.AllDataPoints = dataPointService.GetAllDataPoints(1);
                    // The placeholder with ID 0 goes in at index 0 so the next line can select it
                    // as the default choice.
                    instance.AllDataPoints.Insert(0, new DataPoint() { DataPointID = 0, Description = "Please select" });
                    instance.SelectedDataPoint = instance.AllDataPoints.FirstOrDefault(d => d.DataPointID == 0);
                    instance.ChartSettingsViewModel = new ChartSettingsViewModel(ChartTimeSpanOption.Hours24);

                }
                return instance;
            }
        }

        private ChartPageDesignModel()
        {
        }
    }
}
