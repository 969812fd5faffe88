/*
 * Holds one data point's ID, line colour and measurement collection as bindable properties; each
 * setter ignores an equal value, otherwise stores it and raises a change notification.
 */
using System.Collections.ObjectModel;

namespace ACS800ViewModelLibrary.ViewModels
{
    public class DataPointMeasurementsViewModel : BaseViewModel
	{
		#region Properties

		private string _lineColor;
		public string LineColor
		{
			get { return _lineColor; }
			set
			{
				if (_lineColor == value)
					return;

				_lineColor = value;
				RaisePropertyChanged(() => LineColor);
			}
		}

		private int _dataPointID;
		public int DataPointID
		{
			get { return _dataPointID; }
			set
			{
				if (_dataPointID == value)
					return;

				_dataPointID = value;
				RaisePropertyChanged(() => DataPointID);
			}
		}

		private ObservableCollection<ACS800Library.Models.Measurement> _measurements;
		public ObservableCollection<ACS800Library.Models.Measurement> Measurements
		{
			get { return _measurements; }
			set
			{
				// Compares references, so only swapping in another collection notifies here;
				// adding or removing items is reported by the collection itself.
				if (_measurements == value)
					return;

				_measurements = value;
				RaisePropertyChanged(() => Measurements);
			}
		}

		#endregion Properties
	}
}
