// Stand-in for the Windows Phone 8 SDK (Microsoft.Phone.*), the phone toolkit's WrapPanel and
// PerformanceProgressBar, Coding4Fun's ToastPrompt and RoundButton, and page navigation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, object content, NavigationMode mode) { Uri = uri; Content = content; NavigationMode = mode; }
        public Uri Uri { get; }
        public object Content { get; }
        public NavigationMode NavigationMode { get; }
    }
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception e) { Uri = uri; Exception = e; }
        public Uri Uri { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        public NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; }
    }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
        public object RemoveBackEntry() => frame.RemoveBackEntry();
    }
}

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait, Landscape, PortraitOrLandscape }
    public enum PageOrientation { None, Portrait, Landscape, PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight }

    public class PhoneApplicationPage : Page
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; } = new NavigationContext(new Dictionary<string, string>());
        public Microsoft.Phone.Shell.IApplicationBar ApplicationBar { get; set; }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
        internal void PressBack(CancelEventArgs e)
        {
            BackKeyPress?.Invoke(this, e);
            if (!e.Cancel) OnBackKeyPress(e);
        }
    }

    /// <summary>Navigation is queued on the UI thread; a Navigate made while one is pending replaces it.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<(PhoneApplicationPage Page, Uri Uri)> backStack = new Stack<(PhoneApplicationPage, Uri)>();
        private Uri pending;
        public static PhoneApplicationFrame Current { get; private set; }
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack => backStack.Count > 0;
        public PhoneApplicationPage Page => Content as PhoneApplicationPage;
        internal NavigationService Service { get; }

        public PhoneApplicationFrame()
        {
            Current = this;
            Service = new NavigationService(this);
        }

        public bool Navigate(Uri source)
        {
            var first = pending == null;
            pending = source;
            if (first) Deployment.Current.Dispatcher.BeginInvoke(DoNavigate);
            return true;
        }

        private void DoNavigate()
        {
            var uri = pending;
            pending = null;
            if (uri == null) return;
            if (uri.IsAbsoluteUri)
            {
                var args = new NavigationFailedEventArgs(uri, new InvalidOperationException("No XAML was found at the location '" + uri + "'."));
                NavigationFailed?.Invoke(this, args);
                // As on the phone, a failure that no handler marks handled is thrown to the app.
                if (!args.Handled) throw args.Exception;
                return;
            }
            var text = uri.OriginalString;
            var q = text.IndexOf('?');
            var path = (q < 0 ? text : text.Substring(0, q)).TrimStart('/');
            var query = new Dictionary<string, string>();
            if (q >= 0)
                foreach (var pair in text.Substring(q + 1).Split('&').Where(p => p.Length > 0))
                {
                    var eq = pair.IndexOf('=');
                    query[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            var type = XamlLoader.ClassOf(Application.Current.GetType().Assembly, path);
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            page.NavigationContext = new NavigationContext(query);
            page.NavigationService = Service;
            var old = Page;
            if (old != null)
            {
                old.NavigatedFrom(new NavigationEventArgs(uri, page, NavigationMode.New));
                backStack.Push((old, CurrentSource));
            }
            Show(page, uri, NavigationMode.New);
        }

        private void Show(PhoneApplicationPage page, Uri uri, NavigationMode mode)
        {
            Content = page;
            CurrentSource = uri;
            var e = new NavigationEventArgs(uri, page, mode);
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
            page.RaiseLoaded();
        }

        public void GoBack()
        {
            var (page, uri) = backStack.Pop();
            Page?.NavigatedFrom(new NavigationEventArgs(uri, page, NavigationMode.Back));
            Show(page, uri, NavigationMode.Back);
        }

        /// <summary>
        /// Returns the page object itself, where the phone's RemoveBackEntry returns a JournalEntry
        /// for the removed entry.
        /// </summary>
        public object RemoveBackEntry() => backStack.Count > 0 ? backStack.Pop().Page : null;
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>Shows only its selected item; selecting one raises LoadedPivotItem.</summary>
    public class Pivot : Selector
    {
        public object Title { get; set; }
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        public Pivot()
        {
            SelectionChanged += (s, e) => { if (SelectedItem is PivotItem p) LoadedPivotItem?.Invoke(this, new PivotItemEventArgs(p)); };
            Loaded += (s, e) => { if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0; };
        }
    }

    public class WrapPanel : Panel { }

    /// <summary>While one of these runs, the phone counts the app as loading.</summary>
    public class PerformanceProgressBar : Control
    {
        internal static readonly HashSet<PerformanceProgressBar> Running = new HashSet<PerformanceProgressBar>();
        private bool isIndeterminate;
        public bool IsIndeterminate
        {
            get => isIndeterminate;
            set { isIndeterminate = value; if (value) Running.Add(this); else Running.Remove(this); }
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
        /// <summary>A disabled item does not fire.</summary>
        internal void Press() { if (IsEnabled) Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }
    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool preserved) { IsApplicationInstancePreserved = preserved; }
        public bool IsApplicationInstancePreserved { get; }
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
        /// <summary>
        /// Always reports the app instance as preserved, where on the phone the flag is false when
        /// the app comes back after being tombstoned.
        /// </summary>
        internal void RaiseActivated() => Activated?.Invoke(this, new ActivatedEventArgs(true));
        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>The phone's browser is not here: the screen shows the address it was asked to open.</summary>
    public class WebBrowserTask
    {
        public static readonly List<Uri> Opened = new List<Uri>();
        public Uri Uri { get; set; }
        public void Show() => Opened.Add(Uri);
    }
}

namespace Coding4Fun.Phone.Controls
{
    /// <summary>Shows its message until MillisecondsUntilHidden have passed, then raises Completed.</summary>
    public class ToastPrompt : Control
    {
        public static readonly List<string> Shown = new List<string>();
        public string Message { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public int MillisecondsUntilHidden { get; set; }
        public event EventHandler Completed;

        public void Show()
        {
            Shown.Add(Message);
            // Nothing is drawn: the message is only recorded, and Completed is raised once the
            // dispatcher is pumped past the delay, unlike the library's prompt, which shows a
            // popup on screen.
            Deployment.Current.Dispatcher.After(TimeSpan.FromMilliseconds(MillisecondsUntilHidden), () => Completed?.Invoke(this, EventArgs.Empty));
        }
    }

    public class RoundButton : Button { }
}
