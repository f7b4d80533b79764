/*
 * A UserControl base that raises PropertyChanged with the given property name, so subclasses can
 * notify their bindings; nothing is raised when no handler is attached.
 */
namespace AlvoLio.Base
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public class BaseControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
