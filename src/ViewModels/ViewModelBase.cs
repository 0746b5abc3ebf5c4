using System.ComponentModel;

namespace MediaController.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the property name a derived class
    /// passes to OnPropertyChanged.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
