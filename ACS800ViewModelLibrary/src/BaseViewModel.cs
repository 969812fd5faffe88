/*
 * Base for the view models here, built on MvvmLight's ObservableObject for change notification. It
 * adds a Titlevar text property and a public OnPropertyChanged, so code outside the class can
 * raise a notification by property name.
 */
using GalaSoft.MvvmLight;
using System.ComponentModel;

namespace ACS800ViewModelLibrary
{
    public class BaseViewModel : ObservableObject, INotifyPropertyChanged
    {
        private string _titlevar;
        public string Titlevar {
            get => _titlevar;
            set
            {
                if (_titlevar == value)
                    { return; }

                _titlevar = value;

                RaisePropertyChanged(() => Titlevar);
            }
        }

        public void OnPropertyChanged(string name)
        {
            RaisePropertyChanged(name);
        }
    
    }
}
