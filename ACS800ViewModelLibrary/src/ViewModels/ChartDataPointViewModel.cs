/*
 * View model for one data point on the chart: its id, name, color and position. Setting IsActive
 * to false through RemoveActiveDataPointCommand is the removal signal; ChartPageViewModel listens
 * for that IsActive change and takes the item out of its list.
 */
using GalaSoft.MvvmLight.Command;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class ChartDataPointViewModel : BaseViewModel
    {
        string _displayColor;
        bool _isActive;
        int _indexNumber;

        public ChartDataPointViewModel()
        {
            RemoveActiveDataPointCommand = new RelayCommand(() => RemoveActiveDataPoint());
        }

        public int DataPointID { get; set; }

        public string DisplayColor
        {
            get => _displayColor;
            set
            {
                if (_displayColor == value) { return; }

                _displayColor = value;

                RaisePropertyChanged(() => DisplayColor);
            }
        }
            
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) { return; }

                _isActive = value;

                RaisePropertyChanged(() => IsActive);
            }
        }

        public int IndexNumber
        {
            get => _indexNumber;
            set
            {
                if (_indexNumber == value) { return; }

                _indexNumber = value;

                RaisePropertyChanged(() => IndexNumber);
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// Computed on each read and not notified when IndexNumber or Name changes; IndexNumber 2
        /// with Name "Speed" gives "2 - Speed".
        /// </summary>
        public string IndexAndName => IndexNumber.ToString() + " - " + Name;

        #region Remove Active Data Point Command
        public RelayCommand RemoveActiveDataPointCommand { get; set; }

        /// <summary>
        /// If IsActive is already false, the setter returns early and no change event fires.
        /// </summary>
        private void RemoveActiveDataPoint() => IsActive = false;
        #endregion
    }
}
