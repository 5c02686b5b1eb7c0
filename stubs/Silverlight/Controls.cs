// Stand-in for Silverlight's System.Windows.Controls namespace: panels, content controls,
// text, images, ink and media. Elements keep their state and raise their events; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using Silverlight.StandIn;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    /// <summary>
    /// A panel's children; an element can stand in one parent at a time, as in Silverlight.
    /// </summary>
    public class UIElementCollection : IList<UIElement>
    {
        private readonly List<UIElement> _items = new List<UIElement>();
        private readonly UIElement _owner;

        internal UIElementCollection(UIElement owner) { _owner = owner; }

        public int Count { get { return _items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public UIElement this[int index]
        {
            get { return _items[index]; }
            set { RemoveAt(index); Insert(index, value); }
        }

        public void Add(UIElement item) { Insert(_items.Count, item); }

        public void Insert(int index, UIElement item)
        {
            if (item.VisualParent != null)
            {
                throw new InvalidOperationException("Element is already the child of another element.");
            }
            item.VisualParent = _owner;
            _items.Insert(index, item);
        }

        public bool Remove(UIElement item)
        {
            if (!_items.Remove(item)) { return false; }
            item.VisualParent = null;
            return true;
        }

        public void RemoveAt(int index) { Remove(_items[index]); }

        public void Clear()
        {
            foreach (UIElement item in _items) { item.VisualParent = null; }
            _items.Clear();
        }

        public bool Contains(UIElement item) { return _items.Contains(item); }
        public int IndexOf(UIElement item) { return _items.IndexOf(item); }
        public void CopyTo(UIElement[] array, int index) { _items.CopyTo(array, index); }
        public IEnumerator<UIElement> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> VisualChildren { get { return Children; } }
    }

    public class Canvas : Panel
    {
        public static double GetLeft(UIElement element) { return (double)element.GetAttached("Canvas.Left", 0.0); }
        public static void SetLeft(UIElement element, double length) { element.SetAttached("Canvas.Left", length); }
        public static double GetTop(UIElement element) { return (double)element.GetAttached("Canvas.Top", 0.0); }
        public static void SetTop(UIElement element, double length) { element.SetAttached("Canvas.Top", length); }
        public static void SetZIndex(UIElement element, int value) { element.SetAttached("Canvas.ZIndex", value); }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class RowDefinition
    {
        public RowDefinition() { Height = new GridLength(1, GridUnitType.Star); }
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star); }
        public GridLength Width { get; set; }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static int GetRow(FrameworkElement element) { return (int)element.GetAttached("Grid.Row", 0); }
        public static void SetRow(FrameworkElement element, int value) { element.SetAttached("Grid.Row", value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetAttached("Grid.Column", 0); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetAttached("Grid.Column", value); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetAttached("Grid.ColumnSpan", value); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement _child;

        public UIElement Child
        {
            get { return _child; }
            set { _child = Adopt(this, _child, value) as UIElement; }
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }

        internal override IEnumerable<UIElement> VisualChildren { get { if (_child != null) { yield return _child; } } }

        /// <summary>
        /// Makes owner the parent of a new child element and frees the old one.
        /// </summary>
        internal static object Adopt(UIElement owner, object oldChild, object newChild)
        {
            UIElement oldElement = oldChild as UIElement;
            UIElement newElement = newChild as UIElement;
            if (oldElement != null && oldElement.VisualParent == owner) { oldElement.VisualParent = null; }
            if (newElement != null)
            {
                if (newElement.VisualParent != null)
                {
                    throw new InvalidOperationException("Element is already the child of another element.");
                }
                newElement.VisualParent = owner;
            }
            return newChild;
        }
    }

    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; } = 11;
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Always reports success and moves no focus, whereas Silverlight's Control.Focus returns
        /// false when focus cannot be set, for example on a disabled control or one outside the
        /// visual tree.
        /// </summary>
        public bool Focus() { return true; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set { _content = Border.Adopt(this, _content, value); }
        }

        internal override IEnumerable<UIElement> VisualChildren { get { if (_content is UIElement) { yield return (UIElement)_content; } } }
    }

    public class UserControl : Control
    {
        private UIElement _content;

        public UIElement Content
        {
            get { return _content; }
            set { _content = Border.Adopt(this, _content, value) as UIElement; }
        }

        internal override IEnumerable<UIElement> VisualChildren { get { if (_content != null) { yield return _content; } } }
    }

    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>
        /// A click as the user makes it: nothing happens while the button is disabled.
        /// </summary>
        internal virtual void OnClick()
        {
            if (IsEnabled && Click != null) { Click(this, new RoutedEventArgs()); }
        }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase { }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        internal override void OnClick()
        {
            if (!IsEnabled) { return; }
            // Each enabled click flips between true and false, and a null value becomes true.
            // Silverlight's ToggleButton turns null into false, steps through null after true when
            // IsThreeState is set, and raises Checked or Unchecked.
            IsChecked = !IsChecked.GetValueOrDefault();
            base.OnClick();
        }
    }

    public class CheckBox : ToggleButton { }

    public class TextBlock : FrameworkElement
    {
        public TextBlock() { Text = string.Empty; }
        public string Text { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; } = 11;
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;
    }

    public class TextBox : Control
    {
        public TextBox() { Text = string.Empty; }
        public string Text { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemsControl() { Items = new ItemCollection(this); }
        public ItemCollection Items { get; private set; }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get { foreach (object item in Items) { if (item is UIElement) { yield return (UIElement)item; } } }
        }
    }

    public class ItemCollection : List<object>
    {
        private readonly ItemsControl _owner;

        internal ItemCollection(ItemsControl owner) { _owner = owner; }

        /// <summary>
        /// This hiding Add runs only when called on an ItemCollection itself. Insert, AddRange, the
        /// indexer and calls made through IList or List&lt;object&gt; skip Border.Adopt, so those
        /// items get no parent and no check. Remove keeps the parent set, so a removed element
        /// cannot be added again elsewhere. Silverlight's ItemCollection treats every insertion and
        /// removal alike.
        /// </summary>
        public new void Add(object item)
        {
            Border.Adopt(_owner, null, item);
            base.Add(item);
        }
    }

    public class ComboBox : ItemsControl
    {
        private int _selectedIndex = -1;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; }
        }

        public object SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        internal override IEnumerable<UIElement> VisualChildren { get { yield break; } }
    }

    public class ComboBoxItem : ContentControl { }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
    }

    public class InkPresenter : Canvas
    {
        public InkPresenter() { Strokes = new StrokeCollection(); }
        public StrokeCollection Strokes { get; set; }
    }

    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }

    /// <summary>
    /// No sound comes out. A new Source opens on the next frame (MediaOpened, then playing if
    /// AutoPlay); a playing element ends on the frame after it starts (MediaEnded).
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        private Uri _source;
        private bool _opening;

        public MediaElement()
        {
            AutoPlay = true;
            Volume = 0.5;
            CurrentState = MediaElementState.Closed;
            Plugin.Register(this);
        }

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                _opening = value != null;
                CurrentState = value != null ? MediaElementState.Opening : MediaElementState.Closed;
            }
        }

        public bool AutoPlay { get; set; }
        public double Volume { get; set; }
        public TimeSpan Position { get; set; }
        public MediaElementState CurrentState { get; private set; }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;

        public void Play() { CurrentState = MediaElementState.Playing; }
        public void Pause() { CurrentState = MediaElementState.Paused; }

        public void Stop()
        {
            CurrentState = MediaElementState.Stopped;
            Position = TimeSpan.Zero;
        }

        /// <summary>
        /// Raises the events of the frame that follows a change.
        /// </summary>
        internal void OnFrame()
        {
            if (_opening)
            {
                _opening = false;
                CurrentState = AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped;
                if (MediaOpened != null) { MediaOpened(this, new RoutedEventArgs()); }
            }
            else if (CurrentState == MediaElementState.Playing)
            {
                CurrentState = MediaElementState.Paused;
                if (MediaEnded != null) { MediaEnded(this, new RoutedEventArgs()); }
            }
        }
    }
}
