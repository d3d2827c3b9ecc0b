// Stand-in for the Windows Phone 8 Silverlight runtime (System.Windows): element tree, resources,
// styles, templates and the application object, as plain CLR classes with no layout or drawing.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyProperty
    {
        public string Name { get; }
        /// <summary>
        /// The name is the only state and any code can create one, unlike Silverlight, where
        /// properties come from DependencyProperty.Register with a type, an owner and default
        /// metadata.
        /// </summary>
        public DependencyProperty(string name) { Name = name; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();
        internal DependencyObject LogicalParent;

        public void SetValue(DependencyProperty property, object value) { values[property.Name] = value; }
        /// <summary>
        /// A property that was never set gives null here, unlike Silverlight, which returns the
        /// default value registered in the property's metadata.
        /// </summary>
        public object GetValue(DependencyProperty property) => values.TryGetValue(property.Name, out var v) ? v : null;

        internal virtual IEnumerable<DependencyObject> LogicalChildren() { yield break; }

        internal object InheritedDataContext()
        {
            for (var o = this; o != null; o = o.LogicalParent)
                if (o is FrameworkElement fe && fe.HasDataContext) return fe.DataContext;
            return null;
        }

        /// <summary>Adopts a child into the tree, so its bindings see the inherited DataContext.</summary>
        internal T Adopt<T>(T child) where T : class
        {
            if (child is DependencyObject d) { d.LogicalParent = this; d.RefreshBindings(); }
            return child;
        }

        internal void RefreshBindings()
        {
            foreach (var b in Bindings.ToList()) b.Activate();
            foreach (var c in LogicalChildren().ToList()) c?.RefreshBindings();
        }

        /// <summary>Called by a control when the user changes one of its values (TwoWay bindings).</summary>
        internal void TargetChanged(string property)
        {
            foreach (var b in Bindings.Where(b => b.Property == property)) b.UpdateSource();
        }

        /// <summary>
        /// The target property is named by a string here, where Silverlight's SetBinding takes a
        /// DependencyProperty.
        /// </summary>
        public void SetBinding(string property, Binding binding)
        {
            var exp = new BindingExpression(this, property, binding);
            Bindings.RemoveAll(b => b.Property == property);
            Bindings.Add(exp);
            exp.Activate();
        }

        internal IEnumerable<DependencyObject> Descendants()
        {
            foreach (var c in LogicalChildren().ToList())
            {
                if (c == null) continue;
                yield return c;
                foreach (var d in c.Descendants()) yield return d;
            }
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum TextWrapping { NoWrap, Wrap }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct FontStyle { internal string Name; public override string ToString() => Name; }
    public static class FontStyles
    {
        public static readonly FontStyle Normal = new FontStyle { Name = "Normal" };
        public static readonly FontStyle Italic = new FontStyle { Name = "Italic" };
    }
    public struct FontWeight { internal string Name; public override string ToString() => Name; }
    public static class FontWeights
    {
        public static readonly FontWeight Normal = new FontWeight { Name = "Normal" };
        public static readonly FontWeight Bold = new FontWeight { Name = "Bold" };
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event EventHandler<GestureEventArgs> DoubleTap;

        /// <summary>A finger on the element: the phone raises these for a tap and a double tap.</summary>
        internal void RaiseTap()
        {
            MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs());
        }
        internal void RaiseDoubleTap() => DoubleTap?.Invoke(this, new GestureEventArgs());
        internal bool HasTapHandler => MouseLeftButtonDown != null;
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private Style style;
        internal bool HasDataContext;

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        /// <summary>No layout runs here: a page's root reports the phone screen, anything else its set size.</summary>
        public double ActualWidth => !double.IsNaN(Width) ? Width : IsPageRoot ? 480 : 0;
        public double ActualHeight => !double.IsNaN(Height) ? Height : IsPageRoot ? 800 : 0;
        private bool IsPageRoot => LogicalParent is Controls.UserControl || LogicalParent is Controls.Primitives.Popup;

        public object DataContext
        {
            get => HasDataContext ? dataContext : LogicalParent?.InheritedDataContext();
            set
            {
                if (HasDataContext && ReferenceEquals(dataContext, value)) return;
                dataContext = value;
                HasDataContext = true;
                RefreshBindings();
            }
        }

        public Style Style
        {
            get => style;
            // Setters are written straight onto the element and overwrite values already set on
            // it, unlike Silverlight, where a locally set value takes precedence over a style's
            // setter.
            set { style = value; value?.Apply(this); }
        }

        public event RoutedEventHandler Loaded;
        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
            foreach (var c in LogicalChildren().OfType<FrameworkElement>().ToList()) c.RaiseLoaded();
        }

        public object FindName(string name)
        {
            if (Name == name) return this;
            return Descendants().OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
        }
    }

    public class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; } = new List<Setter>();
        internal void Apply(object target)
        {
            foreach (var s in Setters) XamlLoader.SetMember(target, s.Property, s.Value);
        }
    }

    /// <summary>A template keeps its XAML and builds a new tree each time it is loaded.</summary>
    public class FrameworkTemplate
    {
        internal Func<DependencyObject> Factory;
        public DependencyObject LoadContent() => Factory?.Invoke();
    }
    public class DataTemplate : FrameworkTemplate { }

    /// <summary>Enumerates DictionaryEntry, as the phone's does.</summary>
    public class ResourceDictionary : IEnumerable
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();
        private Uri source;
        public Collection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

        public Uri Source
        {
            get => source;
            set { source = value; Application.LoadComponent(this, value); }
        }

        public object this[object key]
        {
            get
            {
                if (items.TryGetValue(key, out var v)) return v;
                foreach (var d in MergedDictionaries.Reverse()) if (d.Contains(key)) return d[key];
                return null;
            }
            set => items[key] = value;
        }

        /// <summary>
        /// A duplicate key silently replaces the earlier value in this stub, unlike Silverlight,
        /// whose Add throws an ArgumentException for a key already present.
        /// </summary>
        public void Add(object key, object value) => items[key] = value;
        public bool Contains(object key) => items.ContainsKey(key) || MergedDictionaries.Any(d => d.Contains(key));
        public IEnumerator GetEnumerator() => items.Select(p => new DictionaryEntry(p.Key, p.Value)).ToList().GetEnumerator();
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }
        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// EnableFrameRateCounter is only stored here, while on the phone setting it shows the frame
    /// rate counters on screen.
    /// </summary>
    public class Settings { public bool EnableFrameRateCounter { get; set; } }
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
        public Content Content { get; } = new Content();
    }
    /// <summary>The phone's screen, 480 x 800.</summary>
    public class Content
    {
        public double ActualWidth => 480;
        public double ActualHeight => 800;
    }

    public class Application
    {
        private UIElement rootVisual;
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            ThemeResources.AddTo(Resources);
        }

        public UIElement RootVisual
        {
            get => rootVisual;
            set { rootVisual = value; (value as FrameworkElement)?.RaiseLoaded(); }
        }

        /// <summary>Builds the XAML embedded under "/Assembly;component/path.xaml" onto the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString.TrimStart('/');
            var cut = path.IndexOf(";component/", StringComparison.Ordinal);
            var asmName = path.Substring(0, cut);
            var asm = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == asmName);
            XamlLoader.LoadComponent(component, XamlLoader.ReadResource(asm, path.Substring(cut + 11)));
        }

        internal bool RaiseUnhandled(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    /// <summary>The phone's theme resources, put into every application's resources from the start.</summary>
    internal static class ThemeResources
    {
        internal static void AddTo(ResourceDictionary r)
        {
            // These brushes are fixed whatever theme is chosen, unlike the phone, whose theme
            // brushes follow the user's light or dark theme and accent color.
            foreach (var (key, color) in new[] {
                ("PhoneForegroundBrush", "#FFFFFFFF"), ("PhoneBackgroundBrush", "#FF000000"), ("PhoneAccentBrush", "#FF1BA1E2"),
                ("PhoneSubtleBrush", "#99FFFFFF") })
                r.Add(key, new Media.SolidColorBrush(Media.Color.Parse(color)));
            r.Add("PhoneFontFamilyNormal", new Media.FontFamily("Segoe WP"));
            r.Add("PhoneFontSizeNormal", 20.0);
            r.Add("PhoneFontSizeExtraLarge", 42.667);
            foreach (var (key, size) in new[] { ("PhoneTextNormalStyle", 20.0), ("PhoneTextTitle1Style", 72.0),
                ("PhoneTextLargeStyle", 32.0), ("PhoneTextSubtleStyle", 20.0), ("PhoneTextAccentStyle", 20.0) })
            {
                // Each text style sets only FontSize, where the phone's text styles also set the
                // font family and foreground.
                var s = new Style { TargetType = typeof(Controls.TextBlock) };
                s.Setters.Add(new Setter { Property = "FontSize", Value = size });
                r.Add(key, s);
            }
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
    public class MouseButtonEventArgs : RoutedEventArgs { }
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The one UI thread's queue. The phone stand-in pumps it; work from other threads is queued here.</summary>
    public class Dispatcher
    {
        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<(DateTime Due, Action Work)> timers = new List<(DateTime, Action)>();
        internal static Func<bool> Busy = () => Microsoft.Phone.Controls.PerformanceProgressBar.Running.Count > 0;

        /// <summary>
        /// Queued work runs only when RunUntilIdle or RunPending is called, and nothing is
        /// returned, unlike Silverlight, whose Dispatcher runs queued work on the UI thread by
        /// itself and returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (gate) { queue.Enqueue(a); Monitor.PulseAll(gate); }
        }
        public void BeginInvoke(Delegate d, params object[] args) => BeginInvoke(() => d.DynamicInvoke(args));

        internal void After(TimeSpan delay, Action a)
        {
            lock (gate) { timers.Add((DateTime.UtcNow + delay, a)); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs queued work and due timers until nothing is queued, pending or loading.</summary>
        public void RunUntilIdle(TimeSpan limit, int quietMilliseconds = 60)
        {
            var end = DateTime.UtcNow + limit;
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                Action next = null;
                lock (gate)
                {
                    if (queue.Count > 0) next = queue.Dequeue();
                    else
                    {
                        var due = timers.OrderBy(t => t.Due).FirstOrDefault(t => t.Due <= DateTime.UtcNow);
                        if (due.Work != null) { timers.Remove(due); next = due.Work; }
                    }
                    if (next == null)
                    {
                        var idle = timers.Count == 0 && !Busy();
                        if (idle && DateTime.UtcNow - quietSince > TimeSpan.FromMilliseconds(quietMilliseconds)) return;
                        Monitor.Wait(gate, 15);
                        continue;
                    }
                }
                Run(next);
                quietSince = DateTime.UtcNow;
            }
        }

        /// <summary>Runs what is queued now, without waiting.</summary>
        public void RunPending()
        {
            while (true)
            {
                Action next;
                lock (gate)
                {
                    if (queue.Count == 0) return;
                    next = queue.Dequeue();
                }
                Run(next);
            }
        }

        private static void Run(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
                if (Application.Current == null || !Application.Current.RaiseUnhandled(e)) throw new UnhandledAppException(e);
            }
        }
    }

    /// <summary>An exception that the app did not handle: on the phone the app closes.</summary>
    public class UnhandledAppException : Exception
    {
        public UnhandledAppException(Exception inner) : base(inner.Message, inner) { }
    }

}

namespace System.Windows.Resources { public class Placeholder { } }
namespace System.Windows.Ink { public class Placeholder { } }
namespace System.Windows.Media.Animation { public class Placeholder { } }
namespace System.ServiceModel { public class Placeholder { } }
namespace Microsoft.Phone.Reactive { public class Placeholder { } }
namespace Microsoft.Phone.Info { public class Placeholder { } }
namespace Microsoft.Phone.Data.Linq { public class Placeholder { } }
namespace ImageTools { public class Placeholder { } }
