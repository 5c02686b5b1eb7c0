// Stand-in for Silverlight's XAML parser, as Application.LoadComponent uses it: builds a XAML
// file's elements into its component (attributes, attached properties, property elements, content
// properties, resources, x:Name and event handlers bound to the component's methods).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlLoader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Media.Effects",
        };

        private readonly object _component;
        private readonly FrameworkElement _scope;
        private readonly List<object> _ancestors = new List<object>();

        private XamlLoader(object component)
        {
            _component = component;
            _scope = component as FrameworkElement;
            if (_scope != null && _scope.NameScope == null) { _scope.NameScope = new Dictionary<string, object>(); }
        }

        internal static void Load(object component, Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            new XamlLoader(component).Fill(component, root);
        }

        #region Elements

        private object Create(XElement element)
        {
            Type type = ResolveType(element.Name);
            object instance = Activator.CreateInstance(type);
            Fill(instance, element);
            return instance;
        }

        private void Fill(object instance, XElement element)
        {
            _ancestors.Add(instance);
            // Resources come first so the element's own attributes can name them.
            foreach (XElement child in element.Elements().Where(e => e.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)))
            {
                FillPropertyElement(instance, child);
            }
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == XName.Get("Class", XamlNamespace) || attribute.Name == XName.Get("Key", XamlNamespace))
                {
                    continue;
                }
                if (attribute.Name == XName.Get("Name", XamlNamespace) || (attribute.Name.LocalName == "Name" && instance is FrameworkElement))
                {
                    Register(instance, attribute.Value);
                    continue;
                }
                SetMember(instance, attribute.Name.LocalName, attribute.Value, this);
            }
            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)) { continue; }
                if (child.Name.LocalName.Contains('.'))
                {
                    FillPropertyElement(instance, child);
                }
                else
                {
                    AddContent(instance, Create(child), child);
                }
            }
            string text = string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if (text.Length > 0)
            {
                SetMember(instance, ContentProperty(instance.GetType()), text, this);
            }
            _ancestors.RemoveAt(_ancestors.Count - 1);
            if (instance is Storyboard) { ((Storyboard)instance).NameScopeOwner = _scope; }
            if (instance is FrameworkElement && instance != _component) { ((FrameworkElement)instance).NameScopeOwner = _scope; }
        }

        private void Register(object instance, string name)
        {
            if (instance is FrameworkElement) { ((FrameworkElement)instance).Name = name; }
            if (_scope != null) { _scope.NameScope[name] = instance; }
        }

        private void FillPropertyElement(object instance, XElement element)
        {
            string name = element.Name.LocalName.Substring(element.Name.LocalName.IndexOf('.') + 1);
            PropertyInfo property = instance.GetType().GetProperty(name);
            object value = property.GetValue(instance);
            foreach (XElement child in element.Elements())
            {
                object item = Create(child);
                if (value is ResourceDictionary)
                {
                    XAttribute key = child.Attribute(XName.Get("Key", XamlNamespace)) ?? child.Attribute(XName.Get("Name", XamlNamespace));
                    ((ResourceDictionary)value).Add(key.Value, item);
                }
                else if (property.PropertyType.IsInstanceOfType(item))
                {
                    property.SetValue(instance, item);
                }
                else
                {
                    Add(value, item);
                }
            }
        }

        private static void AddContent(object instance, object item, XElement element)
        {
            PropertyInfo property = instance.GetType().GetProperty(ContentProperty(instance.GetType()));
            if (property.PropertyType == typeof(object) || property.PropertyType.IsInstanceOfType(item))
            {
                property.SetValue(instance, item);
            }
            else
            {
                Add(property.GetValue(instance), item);
            }
        }

        /// <summary>
        /// Adds through the collection's own Add, so panels and item lists take the child in.
        /// </summary>
        private static void Add(object collection, object item)
        {
            MethodInfo add = collection.GetType().GetMethods()
                .OrderBy(m => m.DeclaringType == collection.GetType() ? 0 : 1)
                .First(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(item));
            add.Invoke(collection, new[] { item });
        }

        private static string ContentProperty(Type type)
        {
            ContentPropertyAttribute attribute = type.GetCustomAttribute<ContentPropertyAttribute>(true);
            if (attribute != null) { return attribute.Name; }
            if (typeof(UserControl).IsAssignableFrom(type)) { return "Content"; }
            if (typeof(TextBlock).IsAssignableFrom(type) || typeof(TextBox).IsAssignableFrom(type)) { return "Text"; }
            throw new InvalidOperationException(type.Name + " has no content property.");
        }

        private Type ResolveType(XName name)
        {
            string space = name.NamespaceName;
            if (space.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string[] parts = space.Substring("clr-namespace:".Length).Split(';');
                Assembly assembly = parts.Length > 1
                    ? Assembly.Load(new AssemblyName(parts[1].Substring("assembly=".Length)))
                    : _component.GetType().Assembly;
                return assembly.GetType(parts[0] + "." + name.LocalName, true);
            }
            return ResolvePresentationType(name.LocalName);
        }

        private static Type ResolvePresentationType(string name)
        {
            foreach (string space in PresentationNamespaces)
            {
                Type type = typeof(UIElement).Assembly.GetType(space + "." + name);
                if (type != null) { return type; }
            }
            throw new InvalidOperationException("Unknown XAML element " + name + ".");
        }

        #endregion

        #region Members

        /// <summary>
        /// Sets a property, an attached property (Owner.Name) or binds an event to the component's
        /// method of that name.
        /// </summary>
        internal static void SetMember(object instance, string name, object value, XamlLoader loader)
        {
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                // This stub looks up the owner only among the built-in presentation namespaces, so
                // an attached property declared on a clr-namespace type throws. Silverlight's
                // parser resolves that owner through the attribute's XML namespace.
                Type owner = ResolvePresentationType(name.Substring(0, dot));
                MethodInfo setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                setter.Invoke(null, new[] { instance, loader.Convert(value, setter.GetParameters()[1].ParameterType) });
                return;
            }
            EventInfo handler = instance.GetType().GetEvent(name);
            if (handler != null && loader != null)
            {
                MethodInfo method = loader._component.GetType().GetMethod((string)value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                handler.AddEventHandler(instance, Delegate.CreateDelegate(handler.EventHandlerType, loader._component, method));
                return;
            }
            PropertyInfo property = instance.GetType().GetProperty(name);
            if (property == null) { throw new InvalidOperationException(instance.GetType().Name + " has no member " + name + "."); }
            property.SetValue(instance, loader == null ? ConvertValue(value, property.PropertyType, null) : loader.Convert(value, property.PropertyType));
        }

        private object Convert(object value, Type type)
        {
            return ConvertValue(value, type, this);
        }

        private object FindResource(string key)
        {
            for (int i = _ancestors.Count - 1; i >= 0; i--)
            {
                FrameworkElement element = _ancestors[i] as FrameworkElement;
                if (element != null && element.HasResources && element.Resources.Contains(key)) { return element.Resources[key]; }
                Application application = _ancestors[i] as Application;
                if (application != null && application.Resources.Contains(key)) { return application.Resources[key]; }
            }
            if (Application.Current != null && Application.Current.Resources.Contains(key)) { return Application.Current.Resources[key]; }
            // A resource that cannot be found throws an InvalidOperationException in this stub,
            // while Silverlight's parser reports it as a XamlParseException.
            throw new InvalidOperationException("Cannot find resource " + key + ".");
        }

        private static object ConvertValue(object value, Type type, XamlLoader loader)
        {
            string text = value as string;
            if (text == null) { return value; }
            // StaticResource is the only markup extension this stub understands. Text such as
            // {Binding ...} or {x:Null} falls through to the converters below as plain text, where
            // Silverlight's parser would evaluate it.
            if (text.StartsWith("{StaticResource ", StringComparison.Ordinal))
            {
                return loader.FindResource(text.Substring(16).TrimEnd('}').Trim());
            }
            Type inner = Nullable.GetUnderlyingType(type);
            if (inner != null) { type = inner; }
            CultureInfo invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string) || type == typeof(object)) { return text; }
            if (type == typeof(double)) { return text == "Auto" ? double.NaN : double.Parse(text, invariant); }
            if (type == typeof(int)) { return int.Parse(text, invariant); }
            if (type == typeof(bool)) { return bool.Parse(text); }
            if (type.IsEnum) { return Enum.Parse(type, text, true); }
            if (type == typeof(Thickness))
            {
                double[] n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Color)) { return ParseColor(text); }
            if (typeof(Brush).IsAssignableFrom(type)) { return new SolidColorBrush(ParseColor(text)); }
            if (type == typeof(GridLength))
            {
                if (text == "Auto") { return GridLength.Auto; }
                if (text.EndsWith("*", StringComparison.Ordinal)) { return new GridLength(text.Length == 1 ? 1 : double.Parse(text.TrimEnd('*'), invariant), GridUnitType.Star); }
                return new GridLength(double.Parse(text, invariant));
            }
            if (type == typeof(Uri)) { return new Uri(text, UriKind.RelativeOrAbsolute); }
            if (type == typeof(ImageSource)) { return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute)); }
            if (type == typeof(FontFamily)) { return new FontFamily(text); }
            if (type == typeof(FontWeight)) { return typeof(FontWeights).GetProperty(text).GetValue(null); }
            if (type == typeof(TimeSpan)) { return TimeSpan.Parse(text, invariant); }
            if (type == typeof(Duration)) { return text == "Automatic" ? Duration.Automatic : new Duration(TimeSpan.Parse(text, invariant)); }
            if (type == typeof(PropertyPath)) { return new PropertyPath(text); }
            if (type == typeof(Point)) { double[] n = Numbers(text); return new Point(n[0], n[1]); }
            if (type == typeof(PointCollection))
            {
                PointCollection points = new PointCollection();
                double[] n = Numbers(text);
                for (int i = 0; i + 1 < n.Length; i += 2) { points.Add(new Point(n[i], n[i + 1])); }
                return points;
            }
            if (type == typeof(Type)) { return ResolvePresentationType(text); }
            throw new InvalidOperationException("Cannot convert '" + text + "' to " + type.Name + ".");
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        private static Color ParseColor(string text)
        {
            if (!text.StartsWith("#", StringComparison.Ordinal))
            {
                // This stub takes named colors only from the properties of the Colors class, so a
                // name without such a property makes GetProperty return null. Silverlight's XAML
                // parser accepts the full set of named colors.
                return (Color)typeof(Colors).GetProperty(text).GetValue(null);
            }
            uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
            if (text.Length == 7) { argb |= 0xFF000000; }
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        #endregion
    }
}
