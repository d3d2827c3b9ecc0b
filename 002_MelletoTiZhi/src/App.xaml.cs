/*
 * Sets up the app at start-up: it hooks the unhandled-exception handler, loads the XAML, copies
 * colours from a theme dictionary into existing brushes and creates the root frame. Three static
 * properties read XML files under AskData on each access and pick the text that matches the
 * current UI culture. One MainViewModel is created lazily and shared by the pages. On launch the
 * local database is created if it is absent, and on activation the view model loads its data if it
 * has not done so yet.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using Melleto.TiZhi.Models;
using System.IO.IsolatedStorage;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
namespace Melleto.TiZhi
{
    public partial class App : Application
    {
        private static MainViewModel mainViewModel;

        public static string AppLang
        {

            get
            {
                // Only the exact name "zh-TW" selects traditional text; every other culture, such
                // as zh-HK or en-US, falls back to "zh-CN", so each localized XML element needs
                // children with both names.
                return CultureInfo.CurrentUICulture.Name == "zh-TW" ? "zh-TW" : "zh-CN";
            }
        }

        public static List<AskTypeModel> AskType
        {
            get
            {
                // Every read of this property loads and parses the file again and returns a new
                // list, so a caller that holds on to the list avoids the repeated parse.
                var xDoc = XDocument.Load("AskData/AskType.xml");
                var query = from type in xDoc.Descendants("Type")
                            select new AskTypeModel
                            {
                                // Missing elements make Element return null and throw a
                                // NullReferenceException, and malformed Id or Good text makes
                                // int.Parse or bool.Parse throw a FormatException.
                                Id = int.Parse(type.Element("Id").Value),
                                Name = type.Element("Name").Element(AppLang).Value,
                                Feature = type.Element("Feature").Element(AppLang).Value,
                                Health = type.Element("Health").Element(AppLang).Value,
                                Good = bool.Parse(type.Element("Good").Value)
                            };
                return query.ToList();
            }
        }

        public static List<AskDataModel> AskData
        {
            get
            {
                var xDoc = XDocument.Load("AskData/AskData.xml");
                var query = from ask in xDoc.Descendants("Ask")
                            select new AskDataModel
                            {
                                // Gender is kept as a number here, matching the 1 or 2 that
                                // MainPage passes to StartTest.
                                Id = int.Parse(ask.Element("Id").Value),
                                Text = ask.Element("Text").Element(AppLang).Value,
                                Gender = int.Parse(ask.Element("Gender").Value)                                
                            };
                return query.ToList();
            }
        }

        public static List<AskLinkModel> AskLink
        {
            get
            {
                var xDoc = XDocument.Load("AskData/AskLink.xml");
                var query = from link in xDoc.Descendants("Link")
                            select new AskLinkModel
                            {
                                // Each link pairs an Ask Id from AskData.xml with a Type Id from
                                // AskType.xml.
                                Ask = int.Parse(link.Element("Ask").Value),
                                Type = int.Parse(link.Element("Type").Value),
                                Reverse = bool.Parse(link.Element("Reverse").Value)
                            };
                return query.ToList();
            }
        }

        public static MainViewModel MainViewModel
        {
            get
            {
                // The instance is created on first access and then returned for the rest of the
                // app's life, so MainPage and the activation handler work on the same object.
                if (mainViewModel == null)
                    mainViewModel = new MainViewModel();
                return mainViewModel;
            }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            // The handler is attached before InitializeComponent, so exceptions thrown while the
            // XAML loads also reach it.
            UnhandledException += Application_UnhandledException;

            InitializeComponent();
            // This runs after InitializeComponent, once the application resources it rewrites are
            // in place.
            MergeCustomColors();
            InitializePhoneApplication();
            if (Debugger.IsAttached)
            {              
                Application.Current.Host.Settings.EnableFrameRateCounter = false;
                // With the debugger attached, idle detection is turned off so the phone does not
                // lock the screen during a debug session.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;                
            }
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            using (var dc = new TiZhiDataContext(TiZhiDataContext.DbConnectionString))
            {
                // The database is created only when it does not exist, so stored data survives
                // between launches; the using block disposes the context.
                if (!dc.DatabaseExists())
                {
                    dc.CreateDatabase();
                }
            }
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // The flag check stops a second load when the view model already holds data, for
            // example after MainPage_Loaded has run.
            if (!MainViewModel.IsDataLoaded)
            {
                MainViewModel.LoadData();
            }
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // e.Handled is never set, so once the debugger is resumed the exception carries on to
            // the runtime's default handling.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        private void MergeCustomColors()
        {
            ResourceDictionary ThemeResource = new ResourceDictionary();
            ResourceDictionary dictThemeColors = new ResourceDictionary { Source = new Uri("/Melleto.TiZhi;component/Themes/ThemeResources.xaml", UriKind.Relative) };
            ThemeResource.MergedDictionaries.Add(dictThemeColors);
            ResourceDictionary resources = App.Current.Resources;

            // Brushes are updated in place instead of replaced, so anything already referring to
            // an application brush shows the new colour; entries where either side is not a
            // SolidColorBrush are skipped.
            foreach (DictionaryEntry pair in ThemeResource.MergedDictionaries[0])
            {
                SolidColorBrush brushToMergeWith = pair.Value as SolidColorBrush;
                SolidColorBrush brush = resources[pair.Key] as SolidColorBrush;

                if (brush != null && brushToMergeWith != null)
                {
                    brush.Color = brushToMergeWith.Color;
                }
            }
        }

        private bool phoneApplicationInitialized = false;

        private void InitializePhoneApplication()
        {
            // The flag makes a second call a no-op, so only one frame is ever created.
            if (phoneApplicationInitialized)
                return;

            RootFrame = new PhoneApplicationFrame();
            // RootVisual is assigned only after the first navigation completes, so the splash
            // screen stays up until a page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Unsubscribing makes this handler run just once.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
