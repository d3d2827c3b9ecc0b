/*
 * Code-behind for the thread page, built like the board page. OnNavigatedTo reads id, pid, name
 * and type into the ThreadViewModel and sets CurPage to 1. The app-bar buttons page through posts
 * or open the reply page. The shared Messenger tokens "IsFirstPage" and "IsLastPage" enable or
 * disable the previous and next buttons by their fixed position.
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
using Melleto.CcfClient.Common;


namespace Melleto.CcfClient.View
{
  public partial class ThreadView : PageBase
  {
    ThreadViewModel vm;
    public ThreadView()
    {
      InitializeComponent();
      vm = DataContext as ThreadViewModel;

      Messenger.Default.Register<bool>(this, "IsLastPage", IsLastPage);
      Messenger.Default.Register<bool>(this, "IsFirstPage", IsFirstPage);

    }

    /// <summary>
    /// Unlike the board page, only one menu item (index 1) depends on login here.
    /// </summary>
    protected override void IsLogin(bool isLogin)
    {
      ((ApplicationBarIconButton)ApplicationBar.Buttons[1]).IsEnabled = isLogin;
      ((ApplicationBarIconButton)ApplicationBar.Buttons[2]).IsEnabled = isLogin;

      ((ApplicationBarMenuItem)ApplicationBar.MenuItems[1]).IsEnabled = isLogin;
    }

    private void IsLastPage(bool lastPage)
    {
      ((ApplicationBarIconButton)ApplicationBar.Buttons[3]).IsEnabled = !lastPage;

    }
    private void IsFirstPage(bool firstPage)
    {
      ((ApplicationBarIconButton)ApplicationBar.Buttons[0]).IsEnabled = !firstPage;
    }

    /// <summary>
    /// The random suffix gives RandomUrl a fresh value, for example "&amp;rnd=37". Reassigning
    /// CurPage to itself runs its setter again.
    /// </summary>
    private void RefreshData()
    {
      vm.RandomUrl = "&rnd=" + new Random().Next(10000);
      vm.CurPage = vm.CurPage;
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);

      if (NavigationContext.QueryString.Keys.Contains("id"))
      {
        vm.Id = int.Parse(NavigationContext.QueryString["id"]);
        // A plain thread link clears any post id left from an earlier visit.
        vm.Pid = 0;
      }

      if (NavigationContext.QueryString.Keys.Contains("pid"))
      {
        // Read after id, so when both keys are present the pid value wins over the zero set above.
        vm.Pid = int.Parse(NavigationContext.QueryString["pid"]);

        // Removes one entry from the back stack, so pressing Back skips a page. When "replay" is
        // also present, a second entry is removed.
        NavigationService.RemoveBackEntry();
        if (NavigationContext.QueryString.Keys.Contains("replay"))
        {
          NavigationService.RemoveBackEntry();
        }
      }

      if (NavigationContext.QueryString.Keys.Contains("name"))
      {
        vm.Name = NavigationContext.QueryString["name"];
      }

      if (NavigationContext.QueryString.Keys.Contains("type"))
      {
        vm.Type = int.Parse(NavigationContext.QueryString["type"]);
      }

      vm.CurPage = 1;
    }


    private void appbarPrevBtn_Click(object sender, EventArgs e)
    {
      vm.CurPage -= 1;
    }

    private void appbarFavBtn_Click(object sender, EventArgs e)
    {
      AlertHelper.Alert("敬请期待……", 2000, null);
    }

    private void appbarNextBtn_Click(object sender, EventArgs e)
    {
      vm.CurPage += 1;

    }



    private void appbarReplyBtn_Click(object sender, EventArgs e)
    {
      // The quoted post is handed over through a static field on App, because the query string
      // carries only id, type, author and subject. It must be set before the navigation message is
      // sent.
      App.ReplyPostHtml = vm.Message;
      // Author and subject are escaped in the query string.
      Messenger.Default.Send("NewReply.xaml?id=" + vm.Id + "&type=" + vm.Type + "&author=" + HttpUtility.UrlEncode(vm.Author) + "&subject=" + HttpUtility.UrlEncode(vm.Name), "NavigationRequest");
    }

    private void lastestMenu_Click(object sender, EventArgs e)
    {
      // Forwards the thread's type to PageBase's GetNewThread.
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

    /// <summary>
    /// Keeps the list from holding a selection. Resetting the index to -1 raises SelectionChanged
    /// again, and the -1 guard ends that second call without further changes.
    /// </summary>
    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

      ListBox listbox = sender as ListBox;
      if (listbox.SelectedIndex != -1)
      {
        listbox.SelectedIndex = -1;
      }
    }
  }
}
