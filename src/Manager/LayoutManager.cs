/*
 * Turns the stored preview layout setting, an int, into an ItemLayoutStyle. The class has only a
 * private constructor and one static method.
 */
using AlvoLio.Common;

namespace AlvoLio.Manager
{
    public class LayoutManager
    {
        private LayoutManager()
        {
        }

        /// <summary>
        /// Any stored value that matches none of the four styles, such as an out-of-range number,
        /// falls back to LIST.
        /// </summary>
        public static ItemLayoutStyle GetLayoutStyle()
        {
            switch (Properties.Settings.Default.PreviewLayoutStyle)
            {
                case (int)ItemLayoutStyle.LIST:
                    {
                        return ItemLayoutStyle.LIST;
                    }
                case (int)ItemLayoutStyle.GRID:
                    {
                        return ItemLayoutStyle.GRID;
                    }
                case (int)ItemLayoutStyle.TIMELINE:
                    {
                        return ItemLayoutStyle.TIMELINE;
                    }
                case (int)ItemLayoutStyle.TIMELINE_LIST:
                    {
                        return ItemLayoutStyle.TIMELINE_LIST;
                    }
                default:
                    {
                        return ItemLayoutStyle.LIST;
                    }
            }
        }
    }
}
