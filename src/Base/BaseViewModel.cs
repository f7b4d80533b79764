/*
 * A base for view models that raises PropertyChanged by name; an exception thrown by a handler is
 * caught and logged, so it never reaches the caller of OnPropertyChanged.
 */
namespace AlvoLio.Base
{
    using System;
    using System.ComponentModel;

    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception exception)
            {
                AlvoLio.Debug.Logs.Print(exception);
            }
        }
    }
}
