/*
 * Results page for a search. The id and type from the query string go to the SearchViewModel.
 * Paging is done only by setting its CurPage, on arrival or from the previous and next buttons.
 * The IsFirstPage and IsLastPage messages toggle application bar buttons 0 and 2, and the login
 * state toggles button 1.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using HtmlAgilityPack;
using Melleto.CcfClient.Common;
using Melleto.CcfClient.ViewModel;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using GalaSoft.MvvmLight.Messaging;

namespace Melleto.CcfClient.View
{
    public partial class SearchView : PageBase
    {
        private SearchViewModel vm;
        public SearchView()
        {
            InitializeComponent();
            vm = DataContext as SearchViewModel;
            // Both handlers are registered with this page as the recipient and look up application
            // bar buttons by position, so reordering the bar breaks them.
            Messenger.Default.Register<bool>(this, "IsLastPage", IsLastPage);
            Messenger.Default.Register<bool>(this, "IsFirstPage", IsFirstPage);
        }

        /// <summary>
        /// Overrides the PageBase hook, so button 1 is usable only while logged in.
        /// </summary>
        protected override void IsLogin(bool isLogin)
        {
            (ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = isLogin;
        }

        private void IsLastPage(bool lastPage)
        {
            (ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = !lastPage;
        }

        private void IsFirstPage(bool firstPage)
        {
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = !firstPage;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (NavigationContext.QueryString.Keys.Contains("id"))
            {
                vm.Id = int.Parse(NavigationContext.QueryString["id"]);
            }

            // The type is kept on the view model so later results carry their section.
            if (NavigationContext.QueryString.Keys.Contains("type"))
            {
                vm.Type = int.Parse(NavigationContext.QueryString["type"]);
            }

            // OnNavigatedTo also runs when returning with Back, so each arrival restarts at page
            // 1.
            vm.CurPage = 1;
        }

        private void appbarPrevBtn_Click(object sender, EventArgs e)
        {
            // No lower bound is checked here. This relies on the IsFirstPage message disabling the
            // button on page 1.
            vm.CurPage--;
        }

        private void appbarNextBtn_Click(object sender, EventArgs e)
        {
            vm.CurPage++;
        }

        private void ThreadHyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            var thread = (sender as HyperlinkButton).DataContext as Model.ThreadModel;
            // The result's own Type is passed along, so the thread opens in the same section.
            Messenger.Default.Send<string>("ThreadView.xaml?id=" + thread.Id + "&type=" + thread.Type.ToString(), "NavigationRequest");
        }

        private void aboutMenu_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send<string>("About.xaml", "NavigationRequest");
        }

        private void appbarSearchBtn_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send<string>("Search.xaml", "NavigationRequest");
        }
    }
}
