/*
 * Delays closing the attached window until a storyboard has played. The first close is cancelled,
 * the storyboard runs on the window, and its completion closes the window for real; with no
 * storyboard set, closing goes ahead unchanged.
 */
namespace AlvoLio.Behaviors
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media.Animation;
    using Microsoft.Xaml.Behaviors;

    public class WindowCloseBehavior : Behavior<Window>
    {
        public Storyboard Storyboard
        {
            get => (Storyboard)GetValue(StoryboardProperty);
            set => SetValue(StoryboardProperty, value);
        }

        public static readonly DependencyProperty StoryboardProperty =
            DependencyProperty.Register("Storyboard", typeof(Storyboard),
                typeof(WindowCloseBehavior), new PropertyMetadata(null));

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Closing += OnWindowClosing;
        }

        private void OnWindowClosing(object sender, CancelEventArgs args)
        {
            if (Storyboard != null)
            {
                args.Cancel = true;
                // Unsubscribing first lets the Close call made on completion go through instead of
                // being cancelled again.
                AssociatedObject.Closing -= OnWindowClosing;
                Storyboard.Completed += (d, e) => AssociatedObject.Close();
                Storyboard.Begin(AssociatedObject);
            }
        }
    }
}
