/*
 * A TextBlock whose content can be given as a list of inlines through InlineCollection, usable as
 * a normal or an attached property. The change callback ignores targets that are not a
 * BindableTextBlock and values that are not a List<Inline>.
 */
namespace AlvoLio.Components
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    public class BindableTextBlock : TextBlock
    {
        public static readonly DependencyProperty InlineCollectionProperty;

        static BindableTextBlock()
        {
            InlineCollectionProperty = DependencyProperty.RegisterAttached(
                "InlineCollection",
                typeof(List<Inline>),
                typeof(BindableTextBlock),
                new FrameworkPropertyMetadata((sender, args) =>
                {
                    if (!(sender is BindableTextBlock textBlock))
                    {
                        return;
                    }

                    if (!(args.NewValue is List<Inline> inlines))
                    {
                        return;
                    }

                    // Replaces the current inlines instead of appending to them. The callback
                    // fires only when a different list instance is assigned, so changing a bound
                    // list in place updates nothing on screen, and a null value leaves the old
                    // inlines shown.
                    textBlock.Inlines.Clear();
                    textBlock.Inlines.AddRange(inlines);
                }));

            TextProperty.OverrideMetadata(typeof(BindableTextBlock), new FrameworkPropertyMetadata((sender, args) =>
            {
            }));

            InlineCollectionProperty.OverrideMetadata(typeof(BindableTextBlock), new FrameworkPropertyMetadata((sender, args) =>
            {
            }));
        }

        public static List<Inline> GetInlineCollection(DependencyObject element)
        {
            return (List<Inline>)element.GetValue(InlineCollectionProperty);
        }

        public static void SetInlineCollection(DependencyObject element, List<Inline> value)
        {
            element.SetValue(InlineCollectionProperty, value);
        }

        public List<Inline> InlineCollection
        {
            get => (List<Inline>)GetValue(InlineCollectionProperty);
            set => SetValue(InlineCollectionProperty, value);
        }

        /// <summary>
        /// Requires a binding on Text, since GetBindingExpression returns null when there is none.
        /// </summary>
        public void UpdateTextProperty()
        {
            // call to update target TextBlock.Text property binding (required due to inlines are not a won't be TextBlock.Text value)
            GetBindingExpression(TextProperty).UpdateTarget();
        }
    }
}
