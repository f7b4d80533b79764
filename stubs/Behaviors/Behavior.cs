// Stand-in for Microsoft.Xaml.Behaviors.Wpf, which is not served here: Behavior<T> with the
// members the program calls (AssociatedObject, OnAttached), and Attach, which sets the object
// and calls OnAttached as the library does when a behavior is added to an element.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }
    }
}
