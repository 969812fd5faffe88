/*
 * Holds the ordered collection of chart data point view models that ChartPageViewModel fills, adds
 * to and removes from. It starts with an empty collection rather than null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class ChartDataPointListViewModel : BaseViewModel
    {
        ObservableCollection<ChartDataPointViewModel> _activeDataPoints;

        public ChartDataPointListViewModel()
        {
            _activeDataPoints = new ObservableCollection<ChartDataPointViewModel>(new List<ChartDataPointViewModel>());
        }

        public ObservableCollection<ChartDataPointViewModel> ActiveDataPoints
        {
            get => _activeDataPoints;
            set
            {
                // There is no equality check: assigning any collection, even the same one, raises
                // the notification, and code holding the old instance keeps it.
                _activeDataPoints = value;
                RaisePropertyChanged(() => ActiveDataPoints);
            }
        }
    }
}
