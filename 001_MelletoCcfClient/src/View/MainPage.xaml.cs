/*
 * Code-behind for the forum list page. It reloads the forums through MainViewModel and tracks
 * which forum the selected pivot item stands for. It turns app bar taps into page paths sent
 * through the MvvmLight messenger with the token "NavigationRequest". The forum index from the
 * pivot goes to the favorites and search pages as the type query value and to GetNewThread.
 * IsLogin, which overrides the base page, enables or disables the bar entries that need a
 * signed-in user and rebinds the first button.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using HtmlAgilityPack;
using Melleto.CcfClient.ViewModel;
using Melleto.CcfClient.Common;
using Melleto.CcfClient.Model;
using GalaSoft.MvvmLight.Messaging;

namespace Melleto.CcfClient.View
{
    public partial class MainPage : PageBase
    {
        /// <summary>
        /// Taken from DataContext with "as", so it is null when the context is not a MainViewModel
        /// at construction, and RefreshData would then throw.
        /// </summary>
        private MainViewModel vm;
        private int forumType;

        // 构造函数
        public MainPage()
        {
            InitializeComponent();
            // 设置当前论坛
            forumType = 0;
            // 获取当前页面的DataContext对象
            vm = this.DataContext as MainViewModel;
        }
        /// <summary>
        /// Buttons 1 and 2 and menu items 1 and 2 need a signed-in user; index 0 of each list is
        /// not touched here.
        /// </summary>
        protected override void IsLogin(bool isLogin)
        {
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = isLogin;
            ((ApplicationBarIconButton)ApplicationBar.Buttons[2]).IsEnabled = isLogin;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).IsEnabled = isLogin;
            ((ApplicationBarMenuItem)ApplicationBar.MenuItems[2]).IsEnabled = isLogin;
            // Button 0 is reused for two roles, and this runs after every page load, so both
            // handlers are removed before the one for this state is added; otherwise repeated calls
            // would stack handlers and one tap could fire both actions.
            ApplicationBarIconButton loginButton = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            loginButton.Click -= appbarLoginBtn_Click;
            loginButton.Click -= appbarMemcpBtn_Click;
            if(isLogin)
            {
                loginButton.Text = "控制面板";
                loginButton.Click += appbarMemcpBtn_Click;
            }
            else
            {
                loginButton.Text = "用户登录";
                loginButton.Click += appbarLoginBtn_Click;
            }
        }

        /// <summary>
        /// 刷新页面数据
        /// </summary>
        private void RefreshData()
        {
            // RandomUrl is set as ?rnd=N, with N from 0 to 9999, before LoadForum runs, so that
            // load sees the new value.
            vm.RandomUrl = "?rnd=" + new Random().Next(10000);
            vm.LoadForum();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The page reloads only when the navigation URI carries a refer key, whatever its
            // value; a plain return to the page keeps the current list.
            if (NavigationContext.QueryString.Keys.Contains("refer"))
            {
                this.RefreshData();
            }
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext must be a ForumModel, or the cast throws.
            var fm = (ForumModel)((HyperlinkButton)sender).DataContext;
            // The forum name is escaped in the query string, so a name holding "&" or "=" does not
            // split into extra parameters.
            Messenger.Default.Send<string>("ForumView.xaml?id=" + fm.Id + "&type=" + fm.Type + "&name=" + HttpUtility.UrlEncode(fm.Name), "NavigationRequest");

        }

        private void appbarLoginBtn_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send<string>("Login.xaml", "NavigationRequest");
        }

        private void appbarMemcpBtn_Click(object sender, EventArgs e)
        {
            AlertHelper.Alert("敬请期待……", 2000, null);
        }

        private void appbarSettingsBtn_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send<string>("Settings.xaml", "NavigationRequest");
        }

        private void appbarFavBtn_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send<string>("FavoriteView.xaml?type=" + forumType, "NavigationRequest");
        }

        private void appbarChatBtn_Click(object sender, EventArgs e)
        {
            AlertHelper.Alert("敬请期待……", 2000, null);
        }

        /// <summary>
        /// The pivot item's Tag must hold an integer string, or int.Parse throws; the value then
        /// picks the forum used for favorites, search and newest threads.
        /// </summary>
        private void Pivot_LoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            // 设置当前论坛
            forumType = int.Parse(e.Item.Tag.ToString());
        }

        private void lastestMenu_Click(object sender, EventArgs e)
        {
            GetNewThread(forumType);
        }

        private void aboutMenu_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send<string>("About.xaml", "NavigationRequest");
        }

        private void refreshMenu_Click(object sender, EventArgs e)
        {
            RefreshData();
        }

        private void searchMenu_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send<string>("Search.xaml?type=" + forumType, "NavigationRequest");
        }
    }
}
