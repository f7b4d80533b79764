// Stand-in for Microsoft.Xaml.Behaviors.Wpf, which is not served here: Behavior<T> with the
// members the program calls (AssociatedObject, OnAttached).
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; }

        protected virtual void OnAttached()
        {
        }
    }
}
