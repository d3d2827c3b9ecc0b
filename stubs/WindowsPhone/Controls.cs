// Stand-in for the Windows Phone 8 Silverlight controls, text elements and brushes: plain CLR
// properties and events, enough for the apps' XAML and code to build and drive their pages.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>A child list that adopts what is added into the tree.</summary>
    public class ChildCollection<T> : Collection<T> where T : class
    {
        private readonly DependencyObject owner;
        public ChildCollection(DependencyObject owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, owner.Adopt(item)); }
        protected override void SetItem(int index, T item) { base.SetItem(index, owner.Adopt(item)); }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        private ControlTemplate template;
        internal FrameworkElement TemplateRoot;
        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        private bool isEnabled = true;
        public bool IsEnabled { get => isEnabled; set => isEnabled = value; }
        public ControlTemplate Template
        {
            get => template;
            // The template's tree is built as soon as Template is set, whereas Silverlight builds
            // it only when the template is applied.
            set { template = value; TemplateRoot = value == null ? null : Adopt(value.LoadContent() as FrameworkElement); }
        }
        internal override IEnumerable<DependencyObject> LogicalChildren() { if (TemplateRoot != null) yield return TemplateRoot; }
    }

    public class ControlTemplate : FrameworkTemplate { public Type TargetType { get; set; } }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;
        public object Content { get => content; set => content = Adopt(value); }
        /// <summary>
        /// ContentTemplate is stored but never used, so content that is not an element gets no
        /// tree, unlike Silverlight, which builds one from this template.
        /// </summary>
        public DataTemplate ContentTemplate { get; set; }
        internal override IEnumerable<DependencyObject> LogicalChildren()
        {
            foreach (var c in base.LogicalChildren()) yield return c;
            if (content is DependencyObject d) yield return d;
        }
    }

    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        private object content;
        public object Content { get => content; set => content = Adopt(value); }
        internal override IEnumerable<DependencyObject> LogicalChildren() { if (content is DependencyObject d) yield return d; }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;
        public UIElement Content { get => content; set => content = Adopt(value); }
        internal override IEnumerable<DependencyObject> LogicalChildren() { if (content != null) yield return content; }
    }

    public class Page : UserControl { }

    public class Button : ButtonBase { }
    public class HyperlinkButton : ButtonBase { }
    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        private string text = string.Empty;
        public string Text { get => text; set => text = value ?? string.Empty; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public double FontSize { get; set; }
        public FontStyle FontStyle { get; set; }
        public Brush Foreground { get; set; }
    }

    public class TextBox : Control
    {
        private string text = string.Empty;
        /// <summary>
        /// Setting Text raises no TextChanged event here, unlike Silverlight's TextBox.
        /// </summary>
        public string Text { get => text; set { text = value ?? string.Empty; TargetChanged("Text"); } }
        public TextWrapping TextWrapping { get; set; }
        public bool AcceptsReturn { get; set; }
    }

    public class PasswordBox : Control
    {
        private string password = string.Empty;
        public string Password { get => password; set { password = value ?? string.Empty; TargetChanged("Password"); } }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new ChildCollection<UIElement>(this); }
        public ChildCollection<UIElement> Children { get; }
        public Brush Background { get; set; }
        internal override IEnumerable<DependencyObject> LogicalChildren() => Children.Cast<DependencyObject>();
    }

    public enum Orientation { Vertical, Horizontal }
    public class StackPanel : Panel { public Orientation Orientation { get; set; } }

    public enum GridUnitType { Auto, Pixel, Star }
    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
    }
    public class RowDefinition : DependencyObject { public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star); }
    public class ColumnDefinition : DependencyObject { public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star); }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = new DependencyProperty("Grid.Row");
        public static readonly DependencyProperty ColumnProperty = new DependencyProperty("Grid.Column");
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        internal override IEnumerable<DependencyObject> LogicalChildren()
        {
            return base.LogicalChildren().OrderBy(c => GetInt(c, RowProperty)).ThenBy(c => GetInt(c, ColumnProperty));
        }
        private static int GetInt(DependencyObject d, DependencyProperty p) => d.GetValue(p) is int i ? i : 0;
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;
        public UIElement Child { get => child; set => child = Adopt(value); }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        internal override IEnumerable<DependencyObject> LogicalChildren() { if (child != null) yield return child; }
    }

    public class ScrollViewer : ContentControl { }

    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>Shows its items through ItemTemplate or DisplayMemberPath, rebuilt when the source changes.</summary>
    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        internal readonly List<FrameworkElement> Containers = new List<FrameworkElement>();
        public ItemsControl() { Items = new ChildCollection<object>(this); }
        public ChildCollection<object> Items { get; }
        public DataTemplate ItemTemplate { get; set; }
        public string DisplayMemberPath { get; set; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += SourceChanged;
                // Changing ItemTemplate or DisplayMemberPath later does not rebuild the
                // containers, and a non-empty Items list is not rejected, unlike Silverlight,
                // which regenerates on a template change and throws when Items is in use.
                Generate();
            }
        }

        internal IList ItemList => itemsSource != null ? itemsSource.Cast<object>().ToList() : Items.ToList();

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Generate();

        internal void Generate()
        {
            Containers.Clear();
            if (itemsSource == null) return;
            foreach (var item in itemsSource)
            {
                FrameworkElement c;
                if (ItemTemplate != null) c = ItemTemplate.LoadContent() as FrameworkElement;
                else if (!string.IsNullOrEmpty(DisplayMemberPath))
                {
                    c = new TextBlock();
                    c.SetBinding("Text", new Data.Binding(DisplayMemberPath));
                }
                else c = item as FrameworkElement ?? new TextBlock { Text = item?.ToString() };
                if (c == null) continue;
                if (c != item) c.DataContext = item;
                Containers.Add(Adopt(c));
            }
        }

        internal override IEnumerable<DependencyObject> LogicalChildren()
        {
            foreach (var c in base.LogicalChildren()) yield return c;
            if (itemsSource != null) foreach (var c in Containers) yield return c;
            else foreach (var i in Items.OfType<DependencyObject>()) yield return i;
        }
    }

    public class ListBox : Selector { }

    public class RichTextBox : Control
    {
        public RichTextBox() { Blocks = new ChildCollection<Block>(this); }
        public ChildCollection<Block> Blocks { get; }
        public TextWrapping TextWrapping { get; set; }
        public bool IsReadOnly { get; set; }
        internal override IEnumerable<DependencyObject> LogicalChildren() => Blocks;
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        public Input.ICommand Command { get; set; }
        internal virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
            // Both CanExecute and Execute get null, since there is no CommandParameter. CanExecute
            // does not disable the button as it does in Silverlight.
            if (Command != null && Command.CanExecute(null)) Command.Execute(null);
        }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;
        public bool? IsChecked { get => isChecked; set { isChecked = value; TargetChanged("IsChecked"); } }
        internal override void OnClick()
        {
            if (this is RadioButton r)
            {
                var root = (DependencyObject)this;
                while (root.LogicalParent != null) root = root.LogicalParent;
                // Radio buttons without a GroupName are grouped across the whole tree here, since
                // null equals null. Silverlight groups them by their parent panel.
                foreach (var other in root.Descendants().OfType<RadioButton>().Where(o => o != r && o.GroupName == r.GroupName))
                    other.IsChecked = false;
                IsChecked = true;
            }
            else IsChecked = !(IsChecked ?? false);
            base.OnClick();
        }
    }

    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// SelectedItem is read-only here, unlike Silverlight, where it can be set.
        /// </summary>
        public object SelectedItem => selectedIndex >= 0 && selectedIndex < ItemList.Count ? ItemList[selectedIndex] : null;
        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex) return;
                var old = SelectedItem;
                selectedIndex = value;
                var now = SelectedItem;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, now == null ? new object[0] : new[] { now }));
            }
        }
    }

    /// <summary>Open popups are listed for the phone's screen.</summary>
    [ContentProperty("Child")]
    public class Popup : FrameworkElement
    {
        public static readonly List<Popup> Open = new List<Popup>();
        private UIElement child;
        private bool isOpen;
        public UIElement Child { get => child; set => child = Adopt(value); }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public bool IsOpen
        {
            get => isOpen;
            set
            {
                isOpen = value;
                Open.Remove(this);
                // The child's Loaded is raised each time IsOpen becomes true, even on a popup that
                // is already open. No Opened or Closed event is raised, unlike Silverlight.
                if (value) { Open.Add(this); (child as FrameworkElement)?.RaiseLoaded(); }
            }
        }
        internal override IEnumerable<DependencyObject> LogicalChildren() { if (child != null) yield return child; }
    }
}

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }
    }
    public abstract class Block : TextElement { }
    public abstract class Inline : TextElement { }

    [ContentProperty("Inlines")]
    public class Paragraph : Block
    {
        public Paragraph() { Inlines = new ChildCollection<Inline>(this); }
        public ChildCollection<Inline> Inlines { get; }
        internal override IEnumerable<DependencyObject> LogicalChildren() => Inlines;
    }

    [ContentProperty("Text")]
    public class Run : Inline { public string Text { get; set; } = string.Empty; }
    public class LineBreak : Inline { }

    [ContentProperty("Inlines")]
    public class Span : Inline
    {
        public Span() { Inlines = new ChildCollection<Inline>(this); }
        public ChildCollection<Inline> Inlines { get; }
        internal override IEnumerable<DependencyObject> LogicalChildren() => Inlines;
    }

    /// <summary>Tapped, it navigates the page's frame to NavigateUri.</summary>
    public class Hyperlink : Span
    {
        public Uri NavigateUri { get; set; }
        internal void OnClick()
        {
            // The only effect is navigation. This Hyperlink has no Click event or Command, unlike
            // Silverlight's.
            if (NavigateUri != null) Microsoft.Phone.Controls.PhoneApplicationFrame.Current?.Navigate(NavigateUri);
        }
    }

    [ContentProperty("Child")]
    public class InlineUIContainer : Inline
    {
        private UIElement child;
        public UIElement Child { get => child; set => child = Adopt(value); }
        internal override IEnumerable<DependencyObject> LogicalChildren() { if (child != null) yield return child; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public static Color Parse(string s)
        {
            s = s.TrimStart('#');
            if (s.Length == 6) s = "FF" + s;
            var v = Convert.ToUInt32(s, 16);
            return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }
    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }
    public class Brush : DependencyObject { }
    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }
    public class FontFamily
    {
        public FontFamily(string source) { Source = source; }
        public string Source { get; }
    }
    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Reads the picture's size from its PNG, GIF or JPEG header.</summary>
        public void SetSource(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var b = ms.ToArray();
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P')
            {
                PixelWidth = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                PixelHeight = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
            }
            else if (b.Length > 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                PixelWidth = b[6] | (b[7] << 8);
                PixelHeight = b[8] | (b[9] << 8);
            }
            else
            {
                for (var i = 2; i + 9 < b.Length;)
                {
                    if (b[i] != 0xFF) throw new InvalidDataException("不支持的图片格式");
                    var marker = b[i + 1];
                    var len = (b[i + 2] << 8) | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        PixelHeight = (b[i + 5] << 8) | b[i + 6];
                        PixelWidth = (b[i + 7] << 8) | b[i + 8];
                        return;
                    }
                    i += 2 + len;
                }
                throw new InvalidDataException("不支持的图片格式");
            }
        }
    }
    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        /// <summary>
        /// Nothing is loaded from UriSource, so PixelWidth and PixelHeight stay 0 unless SetSource
        /// is called. Silverlight fills them once the image loads.
        /// </summary>
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}
