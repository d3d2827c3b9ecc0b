/*
 * Sets up the phone application. The constructor creates the two image cache folders in isolated
 * storage, hooks the handler for uncaught exceptions, and builds the root frame, which becomes the
 * visible root only after its first navigation. A failed navigation to a web address is caught
 * here: a forum thread link becomes a "NavigationRequest" message for the thread page, and any
 * other link opens in the browser. The static reply and attachment lists are shared state for
 * other pages. The progress bar captured on load is shown and hidden by CcfInstance around each
 * request.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Melleto.CcfClient.ViewModel;
using System.Windows.Threading;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using System.Text.RegularExpressions;
using Melleto.CcfClient.Model;
using HtmlAgilityPack;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using GalaSoft.MvvmLight.Messaging;

namespace Melleto.CcfClient
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared static state read and written elsewhere. Unlike AttachList it is not created in
        /// the constructor, so it stays null until something assigns it.
        /// </summary>
        public static List<HtmlNode> ReplyPostHtml { get; set; }
        public static List<AttachModel> AttachList { get; set; }
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // 附件地址
            AttachList = new List<AttachModel>();
            // The cache folders are created before any page loads, so later writes into them find
            // an existing directory. The DirectoryExists checks keep a second launch from failing
            // on folders that already exist.
            using (var fstore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!fstore.DirectoryExists("ImageCache"))
                {
                    fstore.CreateDirectory("ImageCache");
                }
                if (!fstore.DirectoryExists("SmiliesCache"))
                {
                    fstore.CreateDirectory("SmiliesCache");
                }
            }
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard XAML initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Both settings apply only while a debugger is attached. Here the frame rate counter
            // is switched off rather than on.
            if (Debugger.IsAttached)
            {
                Application.Current.Host.Settings.EnableFrameRateCounter = false;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        // 应用程序启动时(例如，从“开始”菜单启动时)执行的代码
        // 此代码在重新激活应用程序时不执行
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // 应用程序激活时(被置于前台)执行的代码
        // 此代码在首次启动应用程序时不执行
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // 应用程序停用时(被置于后台)执行的代码
        // 此代码在应用程序关闭时不执行
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 应用程序关闭时(例如，用户点击“后退”)执行的代码
        // 此代码在应用程序停用时不执行
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Releases the view models held by ViewModelLocator when the application closes.
            ViewModelLocator.Cleanup();
        }
         
        // 处理导航失败的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
             
            // Only http or https addresses are handled. Any other failed navigation stays
            // unhandled and only breaks into an attached debugger.
            if (Regex.IsMatch(e.Uri.ToString(), @"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?"))
            {
                // 网页链接由论坛页面或浏览器打开，导航失败已处理
                e.Handled = true;
                // Links to the forum's own host open inside the app when they name a thread. Links
                // to other hosts go straight to the browser.
                if (e.Uri.Host == "bbs.et8.net")
                {
                    int threadId = 0;
                    // Takes the digits after showthread.php?t= from the whole URI. For example,
                    // ...showthread.php?t=1234&page=2 gives 1234. If the pattern does not match,
                    // Replace returns the URI unchanged, TryParse fails and threadId stays 0.
                    int.TryParse(Regex.Replace(e.Uri.ToString(), @".*?showthread\.php\?t=(\d+).*", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline), out threadId);
                    if (threadId > 0)
                    {
                        // The first path segment after the host picks the section: live gives
                        // type=1, and anything else gives 0. An address with no such segment also
                        // gives 0, because Replace then returns the full URI. The page itself is
                        // opened by the receiver of the NavigationRequest message.
                        Messenger.Default.Send<string>("ThreadView.xaml?id=" + threadId + "&type=" + (Regex.Replace(e.Uri.ToString(), @".*?bbs\.et8\.net/(.*?)/.*", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline) == "live" ? "1" : "0"), "NavigationRequest");
                    }
                    else
                    {
                        // A forum link without a thread id is shown in the browser instead.
                        var web = new WebBrowserTask();
                        web.Uri = e.Uri;
                        web.Show();
                    }
                }
                else
                {
                    var web = new WebBrowserTask();
                    web.Uri = e.Uri;
                    web.Show();
                }
            }
            else
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    // 导航到新页面失败则强制进入调试器
                    Debugger.Break();
                }
            }
        }

        // 出现未处理的异常时执行的代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 出现未处理的异常则强制进入调试器
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        // 请勿向此方法中添加任何其他代码
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // 创建框架，但先不将它设置为 RootVisual；这允许
            // 启动屏幕保持活动状态，直到应用程序准备
            // 好呈现。
            RootFrame = new PhoneApplicationFrame();
            // The frame style comes from the MainFrameStyle resource. If that resource is not a
            // Style, the cast gives null.
            RootFrame.Style = this.Resources["MainFrameStyle"] as Style;
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            // Every failed navigation in the frame goes through RootFrame_NavigationFailed, where
            // web links are redirected.
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 避免重入
            phoneApplicationInitialized = true;
        }

        // 请勿向此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置根视觉效果以允许应用程序呈现
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 删除此处理程序，因为它不再需要
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        //加载缓冲效果
        private PerformanceProgressBar _globalProgressBar;
        /// <summary>
        /// Stores the sender of this Loaded handler. If the sender is not a PerformanceProgressBar
        /// the field becomes null, and both methods below then do nothing.
        /// </summary>
        private void globalProgressBar_Loaded(object sender, RoutedEventArgs e)
        {
            _globalProgressBar = sender as PerformanceProgressBar;
        }
         
        /// <summary>
        /// CcfInstance calls this before each request. Setting IsIndeterminate starts the bar's
        /// animation, and HideProgressBar stops it again.
        /// </summary>
        public void ShowProgressBar()
        {
            if (_globalProgressBar != null)
            {
                _globalProgressBar.IsIndeterminate = true;
                _globalProgressBar.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// CcfInstance calls this on the UI thread when a request ends, whether it succeeded or
        /// failed.
        /// </summary>
        public void HideProgressBar()
        {
            if (_globalProgressBar != null)
            {
                _globalProgressBar.IsIndeterminate = false;
                _globalProgressBar.Visibility = Visibility.Collapsed;
            }
        }
    }
}
