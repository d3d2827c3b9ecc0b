/*
 * Code-behind for the board page. OnNavigatedTo copies id, name and type from the query string
 * into the ForumViewModel and then sets CurPage to 1. Application-bar taps step CurPage or send
 * navigation strings on the shared Messenger under the "NavigationRequest" token. Page-boundary
 * messages come back on the "IsFirstPage" and "IsLastPage" tokens and switch the previous and next
 * buttons. Buttons and menu items are addressed by position, so their order in the XAML is part of
 * the contract.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using Melleto.CcfClient.ViewModel;
using System.Xml.Serialization;
using Melleto.CcfClient.Model;
using Melleto.CcfClient.Common;
using Microsoft.Phone.Reactive;

namespace Melleto.CcfClient.View
{
  public partial class ForumView : PageBase
  {
    /// <summary>
    /// Taken from the DataContext set in XAML. If that context is not a ForumViewModel, vm is null
    /// and every handler below throws.
    /// </summary>
    ForumViewModel vm;
    public ForumView()
    {
      InitializeComponent();
      vm = DataContext as ForumViewModel;

      // Messenger.Default is process-wide, so any sender using these tokens with a bool reaches
      // this page as well.
      Messenger.Default.Register<bool>(this, "IsLastPage", IsLastPage);
      Messenger.Default.Register<bool>(this, "IsFirstPage", IsFirstPage);

    }

    private void RefreshData()
    {
      // Random.Next(10000) yields 0 to 9999, for example "&rnd=4821".
      vm.RandomUrl = "&rnd=" + new Random().Next(10000);
      // The self-assignment still runs the CurPage setter, even though the page number does not
      // change.
      vm.CurPage = vm.CurPage;
    }

    /// <summary>
    /// Login state switches icon buttons 1 and 2 and menu items 1 and 2. Buttons 0 and 3 are left
    /// to the page-boundary handlers.
    /// </summary>
    protected override void IsLogin(bool isLogin)
    {

      ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = isLogin;
      ((ApplicationBarIconButton)ApplicationBar.Buttons[2]).IsEnabled = isLogin;

      ((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).IsEnabled = isLogin;
      ((ApplicationBarMenuItem)ApplicationBar.MenuItems[2]).IsEnabled = isLogin;
    }
    /// <summary>
    /// Button 3 is the next-page button. It is disabled when the last page is shown.
    /// </summary>
    private void IsLastPage(bool lastPage)
    {
      ((ApplicationBarIconButton)ApplicationBar.Buttons[3]).IsEnabled = !lastPage;

    }
    /// <summary>
    /// Button 0 is the previous-page button. It is disabled on the first page.
    /// </summary>
    private void IsFirstPage(bool firstPage)
    {
      ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = !firstPage;
    }
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);

      if (NavigationContext.QueryString.Keys.Contains("id"))
      {
        // int.Parse throws on a missing or non-numeric value, so the id must be a plain integer.
        vm.Id = int.Parse(NavigationContext.QueryString["id"]);
      }

      if (NavigationContext.QueryString.Keys.Contains("name"))
      {
        vm.Name = NavigationContext.QueryString["name"];
      }

      if (NavigationContext.QueryString.Keys.Contains("type"))
      {
        vm.Type = int.Parse(NavigationContext.QueryString["type"]);
      }

      // Set last, so Id, Name and Type are already in place when the page number is assigned.
      vm.CurPage = 1;

    }

    private void appbarPrevBtn_Click(object sender, EventArgs e)
    {
      vm.CurPage -= 1;
    }

    private void appbarNextBtn_Click(object sender, EventArgs e)
    {
      vm.CurPage += 1;

    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      vm.ShowChildForum = !vm.ShowChildForum;
    }

    private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
    {
      // Each list item's DataContext is the ForumModel it displays. Opening a sub-board navigates
      // to this same page with new parameters.
      ForumModel model = (ForumModel)((HyperlinkButton)sender).DataContext;
      // The board name is escaped in the query string, so characters such as '&' do not split it.
      Messenger.Default.Send("ForumView.xaml?id=" + model.Id + "&type=" + model.Type + "&name=" + HttpUtility.UrlEncode(model.Name), "NavigationRequest");
    }

    private void ThreadHyperlinkButton_Click(object sender, RoutedEventArgs e)
    {
      ThreadModel model = (ThreadModel)((HyperlinkButton)sender).DataContext;
      // Only id and type are passed, so the thread page gets no name here.
      Messenger.Default.Send("ThreadView.xaml?id=" + model.Id + "&type=" + model.Type, "NavigationRequest");
    }

    private void appbarAddBtn_Click(object sender, EventArgs e)
    {
      Messenger.Default.Send("NewThread.xaml?type=" + vm.Type + "&id=" + vm.Id, "NavigationRequest");
    }

    private void lastestMenu_Click(object sender, EventArgs e)
    {
      // GetNewThread comes from PageBase and receives the type of the current board.
      GetNewThread(vm.Type);
    }

    private void aboutMenu_Click(object sender, EventArgs e)
    {
      Messenger.Default.Send("About.xaml", "NavigationRequest");
    }

    private void refreshMenu_Click(object sender, EventArgs e)
    {
      RefreshData();
    }

    private void searchMenu_Click(object sender, EventArgs e)
    {
      Messenger.Default.Send("Search.xaml?type=" + vm.Type + "&id=" + vm.Id, "NavigationRequest");
    }

    private void appbarFavBtn_Click(object sender, EventArgs e)
    {
      // This shows a fixed notice and does nothing else.
      AlertHelper.Alert("敬请期待……", 2000, null);
    }




  }
}
