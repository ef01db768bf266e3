/*
 * An Image control that paints itself: an optional solid fill, then the Source stretched over the
 * control's full actual size, then an optional one-pen rectangle border drawn as four lines. The
 * public fields are plain fields, not dependency properties, so changing them does not cause a new
 * render by itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    internal class NImage : System.Windows.Controls.Image
    {
        public bool IsDrawFill;
        public Pen BorderPen = new Pen(Brushes.Yellow, 1);
        public Brush FillBrush = Brushes.White;
        public bool IsDrawBorder = true;
        public NImage()
        {
            DefaultStyleKey = typeof(NImage);
            // Square caps extend each line half the pen width past its ends, so the four border
            // lines meet at the corners without gaps.
            BorderPen.StartLineCap = PenLineCap.Square;
            BorderPen.EndLineCap = PenLineCap.Square;
            BorderPen.DashStyle = DashStyles.Solid;
            Stretch = Stretch.Fill;
        }

        /// <summary>
        /// The drawing order matters: the fill goes under the image and the border goes on top, so
        /// neither hides the other.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // Get the rectangle of the actual size of the control.
            Rect rect = new Rect(0, 0, ActualWidth, ActualHeight);

            if (IsDrawFill)
            {
                dc.DrawRectangle(FillBrush, null, rect);
            }
            dc.DrawImage(Source, rect);
            if (IsDrawBorder)
            {
                // Draw four borders around the image
                dc.DrawLine(BorderPen, new Point(0, 0), new Point(ActualWidth, 0));
                dc.DrawLine(BorderPen, new Point(ActualWidth, 0), new Point(ActualWidth, ActualHeight));
                dc.DrawLine(BorderPen, new Point(ActualWidth, ActualHeight), new Point(0, ActualHeight));
                dc.DrawLine(BorderPen, new Point(0, ActualHeight), new Point(0, 0));
            }

        }


    }
}
