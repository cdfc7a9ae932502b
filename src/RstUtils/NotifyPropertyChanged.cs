/*
 * Gives subclasses one helper that raises PropertyChanged with the given name, only when there are
 * subscribers.
 */
using System.ComponentModel;

namespace RstUtils
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
