/*
 * Lays out children in masonry style, placing each child in whichever column is currently
 * shortest. Both measure and arrange work out the column count from the width and ColumnWidth and
 * write it back into Columns. Measure sizes each child to one column's width with unbounded height
 * and tracks column heights. Arrange repeats the same greedy placement with the children's
 * DesiredSize, so both passes choose the same columns when they see the same width.
 */
namespace AlvoLio.Components
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public class MasonryPanel : Panel
    {
        public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.RegisterAttached(
            nameof(ColumnWidth),
            typeof(double),
            typeof(MasonryPanel),
            new FrameworkPropertyMetadata(
                200.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure
                | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            nameof(Columns),
            typeof(int),
            typeof(MasonryPanel),
            new FrameworkPropertyMetadata(
                1,
                FrameworkPropertyMetadataOptions.AffectsMeasure
                | FrameworkPropertyMetadataOptions.AffectsArrange));

        public MasonryPanel()
        {
        }

        public double ColumnWidth
        {
            get => Convert.ToDouble(GetValue(ColumnWidthProperty));
            set => SetValue(ColumnWidthProperty, value);
        }

        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Children.Count <= 0)
            {
                return new Size(0, 0);
            }

            Columns = CalculateColumns(availableSize);
            // Each child may take one column's width and any height. For example, a width of 650
            // with ColumnWidth 200 gives 3 columns of about 216.7 each, and an infinite width
            // gives each child its own unbounded column.
            var columnSize = new Size(double.IsPositiveInfinity(availableSize.Width) ? double.PositiveInfinity : availableSize.Width / Columns, double.PositiveInfinity);

            var sizes = new Size[Children.Count];
            var widths = new double[Columns];
            var heights = new double[Columns];

            for (var i = 0; i < Columns; i++)
            {
                widths[i] = 0;
                heights[i] = 0;
            }

            for (var i = 0; i < Children.Count; i++)
            {
                var min = 0;
                // Picks the shortest column, and the strict comparison sends ties to the lowest
                // index, so heights [100, 40, 40] choose column 1.
                for (var j = 1; j < Columns; j++)
                {
                    if (heights[j] < heights[min])
                    {
                        min = j;
                    }
                }

                Children[i].Measure(columnSize);
                sizes[i] = Children[i].DesiredSize;

                heights[min] += sizes[i].Height;

                if (widths[min] < sizes[i].Width)
                {
                    widths[min] = sizes[i].Width;
                }
            }

            var size = new Size(0, 0)
            {
                Width = widths.Max() * Columns,
                Height = heights.Max(),
            };

            // With finite constraints the panel asks for all of the available space; only an
            // infinite dimension reports the content size, which is the widest child times the
            // column count, or the tallest column.
            size.Width = double.IsPositiveInfinity(availableSize.Width) ? size.Width : availableSize.Width;
            size.Height = double.IsPositiveInfinity(availableSize.Height) ? size.Height : availableSize.Height;

            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Children.Count <= 0)
            {
                return new Size(0, 0);
            }

            Columns = CalculateColumns(finalSize);
            var columnSize = new Size(finalSize.Width / Columns, finalSize.Height);

            var heights = new double[Columns];
            var offsets = new double[Columns];

            for (var i = 0; i < Columns; i++)
            {
                heights[i] = 0;
                offsets[i] = 0;
            }

            for (var i = 0; i < Children.Count; i++)
            {
                var min = 0;
                for (var j = 1; j < Columns; j++)
                {
                    if (offsets[j] < offsets[min])
                    {
                        min = j;
                    }
                }

                // Each child keeps its measured height but is stretched or squeezed to the exact
                // column width.
                Children[i].Arrange(new Rect(columnSize.Width * min, offsets[min], columnSize.Width, Children[i].DesiredSize.Height));
                offsets[min] += Children[i].DesiredSize.Height;
            }

            // Reports the full width and the height of the tallest column.
            return new Size(finalSize.Width, offsets.Max());
        }

        /// <summary>
        /// Floors the width divided by ColumnWidth, with a minimum of one, so 150 / 200 gives 0 and
        /// then 1. ColumnWidth must be positive: zero makes the quotient infinite or NaN, and
        /// Convert.ToInt32 rejects that with an OverflowException.
        /// </summary>
        private int CalculateColumns(Size availableSize)
        {
            return double.PositiveInfinity != availableSize.Width
                ? Math.Max(1, Convert.ToInt32(Math.Floor(availableSize.Width / ColumnWidth)))
                : Children.Count;
        }
    }
}
