using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace SparkApp.ViewModels
{
    /// <summary>
    /// Binding context of a page with pull to refresh: the pull runs the page's update, and IsBusy
    /// drives the spinner.
    /// </summary>
    public abstract class RefreshViewModel : INotifyPropertyChanged
    {
        private readonly Action _update;
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        protected RefreshViewModel(Action update)
        {
            _update = update;
            RefreshCommand = new Command(ExecuteRefreshCommand);
        }

        public ICommand RefreshCommand { get; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        private void ExecuteRefreshCommand()
        {
            IsBusy = true;
            // The page reloads its list itself after its delay.
            _update();
            IsBusy = false;
        }
    }
}
