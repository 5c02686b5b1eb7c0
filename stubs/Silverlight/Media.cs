// Stand-in for Silverlight's System.Windows.Media, .Media.Imaging, .Media.Effects, .Media.Media3D,
// .Shapes and .Ink namespaces: brushes, transforms, bitmaps (decoded through StbImageSharp), ink
// strokes and shapes. They keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media;
using StbImageSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public static bool operator ==(Color x, Color y) { return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object o) { return o is Color && (Color)o == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1;
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class Geometry : DependencyObject { }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public class Transform : DependencyObject { }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    [ContentProperty("Children")]
    public class TransformGroup : Transform
    {
        public TransformGroup() { Children = new List<Transform>(); }
        public List<Transform> Children { get; private set; }
    }

    public class ImageSource : DependencyObject { }

    public class PointCollection : List<Point> { }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation, IgnoreImageCache }

    /// <summary>
    /// A decoded image: its pixels as premultiplied ARGB ints, row by row.
    /// </summary>
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
        internal int[] DecodedPixels { get; set; }

        /// <summary>
        /// Decodes a PNG or JPEG stream.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            // StbImageSharp also decodes formats such as BMP, GIF and TGA, so these load here,
            // while Silverlight's BitmapSource.SetSource accepts only PNG and JPEG.
            ImageResult image = ImageResult.FromStream(streamSource, ColorComponents.RedGreenBlueAlpha);
            int[] pixels = new int[image.Width * image.Height];
            byte[] data = image.Data;
            for (int i = 0; i < pixels.Length; i++)
            {
                int a = data[i * 4 + 3];
                int r = data[i * 4] * a / 255;
                int g = data[i * 4 + 1] * a / 255;
                int b = data[i * 4 + 2] * a / 255;
                pixels[i] = (a << 24) | (r << 16) | (g << 8) | b;
            }
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            DecodedPixels = pixels;
        }
    }

    /// <summary>
    /// Built from an address it only records where the image is; SetSource decodes one.
    /// </summary>
    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        /// <summary>
        /// This defaults to None and has no effect here, whereas Silverlight's BitmapImage defaults
        /// to DelayCreation, which holds off decoding until the image is needed.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>
        /// Copies the decoded pixels of the source.
        /// </summary>
        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            Pixels = source.DecodedPixels == null ? new int[PixelWidth * PixelHeight] : (int[])source.DecodedPixels.Clone();
        }

        public int[] Pixels { get; private set; }

    }
}

namespace System.Windows.Media.Effects
{
    public class Effect : DependencyObject { }

    public class BlurEffect : Effect
    {
        public double Radius { get; set; } = 5;
    }

    public class DropShadowEffect : Effect
    {
        public Color Color { get; set; } = Colors.Black;
        public double Direction { get; set; } = 315;
        public double Opacity { get; set; } = 1;
        public double ShadowDepth { get; set; } = 5;
    }
}

namespace System.Windows.Media.Media3D
{
    public struct Matrix3D
    {
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M14 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double M23 { get; set; }
        public double M24 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; }
        public double M34 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double OffsetZ { get; set; }
        public double M44 { get; set; }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
    }

    public class Rectangle : Shape
    {
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public class Polygon : Shape
    {
        public Polygon() { Points = new PointCollection(); }
        public PointCollection Points { get; set; }
    }
}

namespace System.Windows.Input
{
    public struct StylusPoint
    {
        public StylusPoint(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class StylusPointCollection : List<StylusPoint> { }
}

namespace System.Windows.Ink
{
    using System.Windows.Input;

    public class DrawingAttributes
    {
        public Color Color { get; set; } = Colors.Black;
        public double Width { get; set; } = 3;
        public double Height { get; set; } = 3;
    }

    public class Stroke
    {
        public Stroke()
        {
            StylusPoints = new StylusPointCollection();
            DrawingAttributes = new DrawingAttributes();
        }

        public StylusPointCollection StylusPoints { get; private set; }
        public DrawingAttributes DrawingAttributes { get; set; }
    }

    public class StrokeCollection : List<Stroke> { }
}
