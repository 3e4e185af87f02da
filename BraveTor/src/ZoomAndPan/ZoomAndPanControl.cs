using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace BraveTor.ZoomAndPan
{
    /// <summary>
    /// Shows its content at ContentScale, shifted by ContentOffsetX/Y. The offsets are in viewport
    /// pixels: a content point p appears at p * ContentScale - ContentOffset. The content keeps
    /// its own size; the control clips it to the viewport. Inside a ScrollViewer with
    /// CanContentScroll the control is the viewport and does the scrolling (IScrollInfo): the
    /// scroll offsets are ContentOffsetX/Y and the extent is the scaled content.
    /// </summary>
    public class ZoomAndPanControl : ContentControl, IScrollInfo
    {
        private const double ScrollLine = 16;

        public static readonly DependencyProperty ContentScaleProperty =
            DependencyProperty.Register(nameof(ContentScale), typeof(double), typeof(ZoomAndPanControl),
                new FrameworkPropertyMetadata(1.0, OnContentTransformChanged));

        public static readonly DependencyProperty ContentOffsetXProperty =
            DependencyProperty.Register(nameof(ContentOffsetX), typeof(double), typeof(ZoomAndPanControl),
                new FrameworkPropertyMetadata(0.0, OnContentTransformChanged));

        public static readonly DependencyProperty ContentOffsetYProperty =
            DependencyProperty.Register(nameof(ContentOffsetY), typeof(double), typeof(ZoomAndPanControl),
                new FrameworkPropertyMetadata(0.0, OnContentTransformChanged));

        private readonly ScaleTransform _contentScaleTransform = new ScaleTransform();
        private readonly TranslateTransform _contentOffsetTransform = new TranslateTransform();
        private readonly TransformGroup _contentTransform = new TransformGroup();

        /// <summary>
        /// Element whose size ScaleToFit/ScaleToFill fit; the last one given to ScaleToFit, else
        /// the content.
        /// </summary>
        private FrameworkElement _fitElement;

        /// <summary>The content's own (unscaled) size, from the last measure.</summary>
        private Size _unscaledExtent;

        public ZoomAndPanControl()
        {
            _contentTransform.Children.Add(_contentScaleTransform);
            _contentTransform.Children.Add(_contentOffsetTransform);
            ClipToBounds = true;
        }

        public double ContentScale
        {
            get => (double)GetValue(ContentScaleProperty);
            set => SetValue(ContentScaleProperty, value);
        }

        public double ContentOffsetX
        {
            get => (double)GetValue(ContentOffsetXProperty);
            set => SetValue(ContentOffsetXProperty, value);
        }

        public double ContentOffsetY
        {
            get => (double)GetValue(ContentOffsetYProperty);
            set => SetValue(ContentOffsetYProperty, value);
        }

        public double ViewportWidth => ActualWidth;
        public double ViewportHeight => ActualHeight;

        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public ScrollViewer ScrollOwner { get; set; }
        public double ExtentWidth => _unscaledExtent.Width * ContentScale;
        public double ExtentHeight => _unscaledExtent.Height * ContentScale;
        public double HorizontalOffset => ContentOffsetX;
        public double VerticalOffset => ContentOffsetY;

        public void SetHorizontalOffset(double offset) => ContentOffsetX = Math.Max(0, Math.Min(offset, ExtentWidth - ViewportWidth));
        public void SetVerticalOffset(double offset) => ContentOffsetY = Math.Max(0, Math.Min(offset, ExtentHeight - ViewportHeight));
        public void LineUp() => SetVerticalOffset(VerticalOffset - ScrollLine);
        public void LineDown() => SetVerticalOffset(VerticalOffset + ScrollLine);
        public void LineLeft() => SetHorizontalOffset(HorizontalOffset - ScrollLine);
        public void LineRight() => SetHorizontalOffset(HorizontalOffset + ScrollLine);
        public void PageUp() => SetVerticalOffset(VerticalOffset - ViewportHeight);
        public void PageDown() => SetVerticalOffset(VerticalOffset + ViewportHeight);
        public void PageLeft() => SetHorizontalOffset(HorizontalOffset - ViewportWidth);
        public void PageRight() => SetHorizontalOffset(HorizontalOffset + ViewportWidth);
        public void MouseWheelUp() => SetVerticalOffset(VerticalOffset - 3 * ScrollLine);
        public void MouseWheelDown() => SetVerticalOffset(VerticalOffset + 3 * ScrollLine);
        public void MouseWheelLeft() => SetHorizontalOffset(HorizontalOffset - 3 * ScrollLine);
        public void MouseWheelRight() => SetHorizontalOffset(HorizontalOffset + 3 * ScrollLine);
        public Rect MakeVisible(Visual visual, Rect rectangle) => rectangle;

        /// <summary>
        /// Content point shown at the centre of the viewport, the focus for the zoom buttons.
        /// </summary>
        public double ContentZoomFocusX => (ContentOffsetX + ViewportWidth / 2) / ContentScale;
        public double ContentZoomFocusY => (ContentOffsetY + ViewportHeight / 2) / ContentScale;

        /// <summary>
        /// Sets the scale while the given content point stays where it is on screen.
        /// </summary>
        public void ZoomAboutPoint(double newContentScale, Point contentZoomFocus)
        {
            double screenX = contentZoomFocus.X * ContentScale - ContentOffsetX;
            double screenY = contentZoomFocus.Y * ContentScale - ContentOffsetY;
            ContentScale = newContentScale;
            ContentOffsetX = contentZoomFocus.X * newContentScale - screenX;
            ContentOffsetY = contentZoomFocus.Y * newContentScale - screenY;
        }

        /// <summary>
        /// Scales the whole content into the viewport, top-left aligned.
        /// </summary>
        public void ScaleToFit()
        {
            FrameworkElement element = _fitElement ?? Content as FrameworkElement;
            if (element != null)
            {
                ScaleToFit(element, ElementWidth(element), ElementHeight(element));
            }
        }

        public void ScaleToFit(FrameworkElement content, double contentWidth, double contentHeight)
        {
            _fitElement = content;
            if (contentWidth <= 0 || contentHeight <= 0 || ViewportWidth <= 0 || ViewportHeight <= 0)
            {
                return;
            }
            SetScaleAtOrigin(Math.Min(ViewportWidth / contentWidth, ViewportHeight / contentHeight));
        }

        /// <summary>
        /// Scales the content so it covers the whole viewport, top-left aligned.
        /// </summary>
        public void ScaleToFill()
        {
            FrameworkElement element = _fitElement ?? Content as FrameworkElement;
            if (element == null)
            {
                return;
            }
            double contentWidth = ElementWidth(element);
            double contentHeight = ElementHeight(element);
            if (contentWidth <= 0 || contentHeight <= 0 || ViewportWidth <= 0 || ViewportHeight <= 0)
            {
                return;
            }
            SetScaleAtOrigin(Math.Max(ViewportWidth / contentWidth, ViewportHeight / contentHeight));
        }

        private void SetScaleAtOrigin(double scale)
        {
            ContentScale = scale;
            ContentOffsetX = 0;
            ContentOffsetY = 0;
        }

        private static double ElementWidth(FrameworkElement element) => double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
        private static double ElementHeight(FrameworkElement element) => double.IsNaN(element.Height) ? element.ActualHeight : element.Height;

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (oldContent is UIElement oldElement && oldElement.RenderTransform == _contentTransform)
            {
                oldElement.RenderTransform = Transform.Identity;
            }
            if (newContent is UIElement newElement)
            {
                newElement.RenderTransformOrigin = new Point(0, 0);
                newElement.RenderTransform = _contentTransform;
            }
        }

        /// <summary>
        /// The content is measured without limit so it keeps its own size. The control takes the
        /// space it is given (as the scroll owner's viewport, that is the visible area); where it
        /// is given no limit, it takes the scaled content size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size contentSize = base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _unscaledExtent = contentSize;
            ScrollOwner?.InvalidateScrollInfo();
            double width = double.IsInfinity(constraint.Width) ? contentSize.Width * ContentScale : constraint.Width;
            double height = double.IsInfinity(constraint.Height) ? contentSize.Height * ContentScale : constraint.Height;
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (VisualChildrenCount > 0 && GetVisualChild(0) is UIElement child)
            {
                child.Arrange(new Rect(child.DesiredSize));
            }
            return arrangeBounds;
        }

        private static void OnContentTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZoomAndPanControl control = (ZoomAndPanControl)d;
            control._contentScaleTransform.ScaleX = control.ContentScale;
            control._contentScaleTransform.ScaleY = control.ContentScale;
            control._contentOffsetTransform.X = -control.ContentOffsetX;
            control._contentOffsetTransform.Y = -control.ContentOffsetY;
            if (e.Property == ContentScaleProperty)
            {
                control.InvalidateMeasure();
            }
            else
            {
                // A layout pass lets the scroll owner read the new offset into its scroll bars.
                control.InvalidateArrange();
            }
            control.ScrollOwner?.InvalidateScrollInfo();
        }
    }
}
