// Small working replacement of the Liquid control library's Scroller: shows its content and
// scrolls it upwards a little on each Update, starting again from the top after the end.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Liquid
{
    [ContentProperty("Content")]
    public class Scroller : ContentControl
    {
        #region Constants

        /// <summary>
        /// Pixels moved by one Update.
        /// </summary>
        private const double Step = 0.5;

        #endregion

        #region Properties

        /// <summary>
        /// How far the content has moved up, in pixels.
        /// </summary>
        public double VerticalOffset { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Moves the content one frame of scrolling while it is taller than the scroller.
        /// </summary>
        public void Update()
        {
            double viewport = double.IsNaN(Height) ? 0 : Height;
            double extent = ContentHeight();

            if (extent <= viewport)
            {
                VerticalOffset = 0;
                return;
            }

            VerticalOffset += Step;
            if (VerticalOffset > extent - viewport)
            {
                VerticalOffset = 0;
            }
        }

        /// <summary>
        /// The content's height: its own, else the sum of a grid's fixed row heights.
        /// </summary>
        private double ContentHeight()
        {
            FrameworkElement content = Content as FrameworkElement;
            if (content == null)
            {
                return 0;
            }
            if (!double.IsNaN(content.Height))
            {
                return content.Height;
            }

            double height = 0;
            Grid grid = content as Grid;
            if (grid != null)
            {
                foreach (RowDefinition row in grid.RowDefinitions)
                {
                    height += row.Height.GridUnitType == GridUnitType.Pixel ? row.Height.Value : 0;
                }
            }
            return height;
        }

        #endregion
    }
}
