// Stand-in for Silverlight's System.Windows namespace: value types, elements' base classes, the
// Application object and resources. Elements keep their state; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    #region Values

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point && (Point)o == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y); }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// This stub accepts a negative width or height, while Silverlight's Rect throws an
        /// ArgumentException for either.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public static Rect Empty { get { return new Rect(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity); } }
        public bool IsEmpty { get { return Width < 0; } }

        /// <summary>
        /// Becomes the overlap of the two rectangles, or Empty where they do not meet.
        /// </summary>
        public void Intersect(Rect rect)
        {
            if (IsEmpty || rect.IsEmpty) { this = Empty; return; }
            double left = Math.Max(X, rect.X), top = Math.Max(Y, rect.Y);
            double right = Math.Min(Right, rect.Right), bottom = Math.Min(Bottom, rect.Bottom);
            if (right < left || bottom < top) { this = Empty; return; }
            this = new Rect(left, top, right - left, bottom - top);
        }

        public bool Contains(Point p) { return p.X >= X && p.X <= Right && p.Y >= Y && p.Y <= Bottom; }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct FontWeight
    {
        internal string Name;
        public override string ToString() { return Name; }
    }

    /// <summary>
    /// This stub has only Normal and Bold. Silverlight's FontWeights also has SemiBold, Light,
    /// Black and others, and a XAML FontWeight naming one of those makes GetProperty return null
    /// when the loader converts it here.
    /// </summary>
    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Name = "Normal" }; } }
        public static FontWeight Bold { get { return new FontWeight { Name = "Bold" }; } }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public struct Duration
    {
        private TimeSpan? _timeSpan;
        public Duration(TimeSpan timeSpan) { _timeSpan = timeSpan; }
        public static Duration Automatic { get { return new Duration(); } }
        public bool HasTimeSpan { get { return _timeSpan.HasValue; } }
        public TimeSpan TimeSpan { get { return _timeSpan.Value; } }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    #endregion

    #region Dependency objects and elements

    /// <summary>
    /// Holds the attached values (Canvas.Left, Grid.Row, Storyboard.TargetName...) set on it.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<string, object> _attached = new Dictionary<string, object>();

        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }

        internal object GetAttached(string name, object fallback)
        {
            object value;
            return _attached.TryGetValue(name, out value) ? value : fallback;
        }

        internal void SetAttached(string name, object value)
        {
            _attached[name] = value;
        }
    }

    public class UIElement : DependencyObject
    {
        private double _opacity = 1;

        public double Opacity
        {
            get { return _opacity; }
            // Silverlight keeps opacity within 0..1.
            set { _opacity = Math.Max(0, Math.Min(1, value)); }
        }

        public Visibility Visibility { get; set; }
        public Geometry Clip { get; set; }
        public Transform RenderTransform { get; set; }
        public Effect Effect { get; set; }
        public bool UseLayoutRounding { get; set; }

        /// <summary>
        /// The element that holds this one (a panel, content control or border).
        /// </summary>
        internal UIElement VisualParent { get; set; }

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        /// <summary>
        /// This stub does nothing here because nothing is measured or arranged. In Silverlight,
        /// UpdateLayout runs a layout pass so that sizes such as ActualWidth are current
        /// afterwards.
        /// </summary>
        public void UpdateLayout() { }

        /// <summary>
        /// The elements this one shows, for the host's input and listing.
        /// </summary>
        internal virtual IEnumerable<UIElement> VisualChildren { get { yield break; } }

        internal void RaiseKeyDown(KeyEventArgs e) { if (KeyDown != null) { KeyDown(this, e); } }
        internal void RaiseKeyUp(KeyEventArgs e) { if (KeyUp != null) { KeyUp(this, e); } }
        internal void RaiseMouseEnter(MouseEventArgs e) { if (MouseEnter != null) { MouseEnter(this, e); } }
        internal void RaiseMouseLeave(MouseEventArgs e) { if (MouseLeave != null) { MouseLeave(this, e); } }

        /// <summary>
        /// This calls only this element's own handlers, and the caller must walk the parents.
        /// Silverlight routes MouseLeftButtonDown up the tree itself until a handler sets Handled.
        /// </summary>
        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (MouseLeftButtonDown != null) { MouseLeftButtonDown(this, e); }
        }
    }

    public class FrameworkElement : UIElement
    {
        private Style _style;
        private ResourceDictionary _resources;

        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
            Name = string.Empty;
        }

        public double Width { get; set; }
        public double Height { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public DependencyObject Parent { get { return VisualParent; } }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        internal bool HasResources { get { return _resources != null; } }

        /// <summary>
        /// Setting a style applies its setters to this element.
        /// </summary>
        public Style Style
        {
            get { return _style; }
            // This stub never checks TargetType, and a later style or null leaves the earlier
            // setters' values in place. Silverlight rejects a style whose TargetType the element
            // does not derive from. It also drops values that came from a style when that style is
            // replaced.
            set
            {
                _style = value;
                if (value != null) { value.ApplyTo(this); }
            }
        }

        /// <summary>
        /// The names that a XAML file registered (x:Name) when this element was its component.
        /// </summary>
        internal Dictionary<string, object> NameScope { get; set; }

        /// <summary>
        /// The component whose XAML created this element.
        /// </summary>
        internal FrameworkElement NameScopeOwner { get; set; }

        public object FindName(string name)
        {
            for (UIElement element = this; element != null; element = element.VisualParent)
            {
                FrameworkElement framework = element as FrameworkElement;
                if (framework == null) { continue; }
                FrameworkElement scope = framework.NameScope != null ? framework : framework.NameScopeOwner;
                object found;
                if (scope != null && scope.NameScope.TryGetValue(name, out found)) { return found; }
                if (scope != null) { return null; }
            }
            return null;
        }

    }

    public class ResourceDictionary : IEnumerable
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        public int Count { get { return _items.Count; } }

        public object this[object key]
        {
            get { object value; return _items.TryGetValue(key, out value) ? value : null; }
            set { _items[key] = value; }
        }

        public void Add(object key, object value) { _items.Add(key, value); }
        public bool Contains(object key) { return _items.ContainsKey(key); }
        public void Remove(object key) { _items.Remove(key); }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class Setter
    {
        public object Property { get; set; }
        public object Value { get; set; }
    }

    [System.Windows.Markup.ContentProperty("Setters")]
    public class Style
    {
        public Style() { Setters = new List<Setter>(); }
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; private set; }

        internal void ApplyTo(FrameworkElement element)
        {
            foreach (Setter setter in Setters)
            {
                XamlLoader.SetMember(element, setter.Property.ToString(), setter.Value, null);
            }
        }
    }

    #endregion

    #region Application

    public class StartupEventArgs : EventArgs
    {
        public StartupEventArgs(IDictionary<string, string> initParams) { InitParams = initParams; }
        public IDictionary<string, string> InitParams { get; private set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception exception) { ExceptionObject = exception; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        /// <summary>
        /// The address that the host says the application was loaded from.
        /// </summary>
        internal static Uri PendingSource;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            Host = new SilverlightHost(PendingSource);
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public SilverlightHost Host { get; private set; }
        public UIElement RootVisual { get; set; }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseStartup(IDictionary<string, string> initParams)
        {
            if (Startup != null) { Startup(this, new StartupEventArgs(initParams)); }
        }

        internal void RaiseExit() { if (Exit != null) { Exit(this, EventArgs.Empty); } }

        /// <summary>
        /// Gives the exception to the application's handler; false when nobody handled it.
        /// </summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(exception);
            if (UnhandledException != null) { UnhandledException(this, args); }
            return args.Handled;
        }

        /// <summary>
        /// Builds the embedded XAML named by the address into the given component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            using (Stream stream = OpenResource(resourceLocator))
            {
                XamlLoader.Load(component, stream);
            }
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Stream stream = OpenResource(uriResource);
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        /// <summary>
        /// Opens "[/]Assembly;component/path" from the assembly's embedded resources.
        /// </summary>
        private static Stream OpenResource(Uri uri)
        {
            // This stub resolves only "Assembly;component/path" addresses. A plain relative path
            // to a file in the package, which Silverlight looks up in the .xap, throws an
            // ArgumentException here instead.
            string text = uri.OriginalString.TrimStart('/');
            int split = text.IndexOf(";component/", StringComparison.Ordinal);
            if (split < 0) { throw new ArgumentException("Not a component address: " + text); }
            Assembly assembly = Assembly.Load(new AssemblyName(text.Substring(0, split)));
            return assembly.GetManifestResourceStream(text.Substring(split + ";component/".Length));
        }
    }

    public class Deployment
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current { get { return _current; } }
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    #endregion
}

namespace System.Windows.Interop
{
    public class Settings
    {
        public int MaxFrameRate { get; set; } = 60;
    }

    public class SilverlightHost
    {
        public SilverlightHost(Uri source)
        {
            Source = source;
            Settings = new Settings();
        }

        public Uri Source { get; private set; }
        public Settings Settings { get; private set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream) { Stream = stream; }
        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that a XAML element's children fill.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
