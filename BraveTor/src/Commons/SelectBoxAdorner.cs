using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace BraveTor.Commons
{
    /// <summary>
    /// Rubber-band rectangle drawn over the monitoring page while the mouse drags from the start
    /// point. Rectangle is in the page's coordinates, ready for a hit test.
    /// </summary>
    public class SelectBoxAdorner : Adorner
    {
        private static readonly Brush FillBrush = new SolidColorBrush(Color.FromArgb(0x30, 0x1E, 0x90, 0xFF));
        private static readonly Pen BorderPen = new Pen(new SolidColorBrush(Color.FromRgb(0x1E, 0x90, 0xFF)), 1);

        private readonly Point _start;
        private Point _end;

        public SelectBoxAdorner(UIElement adornedElement, Point start) : base(adornedElement)
        {
            _start = start;
            _end = start;
            // The box must not take the mouse events that move and end it.
            IsHitTestVisible = false;
        }

        public Rect Rectangle => new Rect(_start, _end);

        public void Update(Point end)
        {
            _end = end;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(FillBrush, BorderPen, Rectangle);
        }
    }
}
