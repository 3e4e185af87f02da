using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BraveTor.Commons
{
    public static class XamlToPngBytesConverter
    {
        /// <summary>
        /// Renders the element as it is shown now into a PNG at the given DPI (96 is one pixel per
        /// device-independent unit).
        /// </summary>
        public static byte[] XamlToPngBytes(FrameworkElement element, int dpi)
        {
            double scale = dpi / 96.0;
            int width = (int)Math.Ceiling(element.ActualWidth * scale);
            int height = (int)Math.Ceiling(element.ActualHeight * scale);

            // Drawn through a brush so the element's position in its parent does not shift the
            // capture.
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            }

            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            return stream.ToArray();
        }
    }
}
