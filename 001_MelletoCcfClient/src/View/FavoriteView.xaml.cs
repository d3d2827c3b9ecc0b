/*
 * Code-behind for the favorites page, which drives a FavoriteViewModel taken from its DataContext
 * through the Type and CurPage properties. IsFirstPage and IsLastPage messages enable or disable
 * the paging buttons. Every navigation out of the page is sent as a "NavigationRequest" message,
 * which PageBase carries out under /View/.
 */
using System;
using System.Linq;

using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using Melleto.CcfClient.Model;
using Melleto.CcfClient.ViewModel;

namespace Melleto.CcfClient.View
{
    public partial class FavoriteView : PageBase
    {
        private FavoriteViewModel vm = null;
        public FavoriteView()
        {
            InitializeComponent();
            vm = base.DataContext as FavoriteViewModel;
            Messenger.Default.Register<bool>(this, "IsLastPage", IsLastPage);
            Messenger.Default.Register<bool>(this, "IsFirstPage", IsFirstPage);
        }

        /// <summary>
        /// Empty override: login broadcasts change nothing on this page.
        /// </summary>
        protected override void IsLogin(bool isLogin)
        {
        }

        /// <summary>
        /// The application bar button at index 1 is disabled on the last page, and the one at index
        /// 0, in IsFirstPage, is disabled on the first.
        /// </summary>
        private void IsLastPage(bool lastPage)
        {
            ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = !lastPage;
        }

        private void IsFirstPage(bool firstPage)
        {
            ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = !firstPage;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // type is optional and keeps its last value when absent; a non-numeric value makes
            // int.Parse throw. Paging restarts at 1 on every arrival, including a return by the
            // back key.
            if (NavigationContext.QueryString.Keys.Contains("type"))
            {
                vm.Type = int.Parse(NavigationContext.QueryString["type"]);
            }
            vm.CurPage = 1;
        }

        private void appbarPrevBtn_Click(object sender, EventArgs e)
        {
            vm.CurPage = vm.CurPage - 1;
        }

        private void appbarNextBtn_Click(object sender, EventArgs e)
        {
            vm.CurPage = vm.CurPage + 1;
        }

        private void ThreadHyperlinkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ThreadModel model = (ThreadModel)((System.Windows.Controls.HyperlinkButton)sender).DataContext;
            Messenger.Default.Send<string>("ThreadView.xaml?id=" + model.Id + "&type=" + model.Type, "NavigationRequest");
        }

        private void aboutMenu_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send<string>("About.xaml", "NavigationRequest");
        }

        private void appbarSearchBtn_Click(object sender, System.EventArgs e)
        {
            Messenger.Default.Send<string>("Search.xaml", "NavigationRequest");
        }
    }
}
