/*
 * View model for one page of search results. Setting CurPage clears ThreadList and requests
 * "search.php" for the search id, type and page. The reply callback fills the list from thread
 * divs and takes Name from the first title div. It then sets _maxPage from the page navigation and
 * reports the first- and last-page state on the shared Messenger. Id and Type raise no change
 * notification, so they must be set before CurPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Melleto.CcfClient.Model;
using System.Xml.Linq;
using Melleto.CcfClient.Common;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using HtmlAgilityPack;
using GalaSoft.MvvmLight.Messaging;

namespace Melleto.CcfClient.ViewModel
{
  public class SearchViewModel : ViewBase
  {
    public SearchViewModel()
    {
      _id = 0;
      _type = 0;
      // _maxPage starts at 1, so until the first reply is parsed only page 1 is accepted.
      _curPage = 1;
      _maxPage = 1;

      _name = string.Empty;

      _threadList = new ObservableCollection<ThreadModel>();

    }

    private int _id;
    public int Id
    {
      get
      {
        return _id;
      }
      set
      {
        // No notification is raised here, so bindings on Id are not refreshed when it changes.
        _id = value;
      }
    }

    private int _type;
    public int Type
    {
      get
      {
        return _type;
      }
      set
      {
        _type = value;
      }
    }

    private string _name;
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
        RaisePropertyChanged("Name");
      }
    }

    private ObservableCollection<ThreadModel> _threadList;
    public ObservableCollection<ThreadModel> ThreadList
    {
      get
      {
        return _threadList;
      }
      set
      {
        _threadList = value;
        RaisePropertyChanged("ThreadList");
      }
    }

    #region CurPage
    private int _curPage;
    private int _maxPage;
    public int CurPage
    {
      get
      {
        return _curPage;
      }
      set
      {
        // Out-of-range values are dropped silently. With _maxPage = 5, setting 0 or 6 leaves the
        // page and list unchanged.
        if (value < 1 || value > _maxPage)
          return;

        _curPage = value;
        // The list is emptied at once, before the request completes.
        ThreadList.Clear();
        // The requested page is captured so the callback can compare it with _curPage when the
        // reply arrives.
        var page = _curPage;
        CcfInstance.Instance.GetHttpHtml(Type, "search.php?searchid=" + Id + "&pp=30&page=" + _curPage, (location, html) =>
        {
          // A reply for a page left before it came is dropped, so two pages never mix.
          if (page != _curPage) return;


          HtmlDocument doc = new HtmlDocument();
          doc.LoadHtml(html);
          var nodes = from n in doc.DocumentNode.Descendants("div")
                      where n.Attributes != null && n.Attributes["class"] != null
                       && (n.Attributes["class"].Value == "thread_new" || n.Attributes["class"].Value == "thread_lock" || n.Attributes["class"].Value == "thread" || n.Attributes["class"].Value == "thread_moved" || n.Attributes["class"].Value == "sticky")
                      select n;
          foreach (var node in nodes)
          {
            // The first direct <a> child is the thread link. A matching div without one throws.
            var current = node.Element("a");
            var thread = new ThreadModel();
            // For example, "showthread.php?t=55" becomes the id "55".
            thread.Id = current.Attributes["href"].Value.Replace("showthread.php?t=", "");
            thread.Name = System.Net.HttpUtility.HtmlDecode(current.InnerText);
            thread.Type = Type;



            // The scan walks forward through later siblings and stops at the first windowbg div.
            // If none is found, Author stays unset.
            for (var userNode = node.NextSibling; userNode != null; userNode = userNode.NextSibling)
            {
              if (userNode.Name == "div" && userNode.Attributes != null && userNode.Attributes["class"] != null && userNode.Attributes["class"].Value == "windowbg")
              {
                thread.Author = System.Net.HttpUtility.HtmlDecode(userNode.InnerText.Trim());
                break;
              }
            }

            var span = node.Element("span");
            if (span != null)
            {
              // The last link in the span gives the highest page. "showthread.php?t=55&amp;page=4"
              // decodes to "showthread.php?t=55&page=4", and removing the prefix leaves "4".
              thread.Multi = System.Net.HttpUtility.HtmlDecode(span.Elements("a").Last().Attributes["href"].Value).Replace("showthread.php?t=" + thread.Id + "&page=", "");
            }
            ThreadList.Add(thread);
          }

          var titleNode = (from n in doc.DocumentNode.Descendants("div")
                           where n.Attributes != null && n.Attributes["class"] != null
                           && n.Attributes["class"].Value == "titlebg" select n).FirstOrDefault();

          if (titleNode != null)
          {
            // The first titlebg div's decoded text replaces the shown name.
            Name = System.Net.HttpUtility.HtmlDecode(titleNode.InnerText);
          }

          var pageTag = (from n in doc.DocumentNode.Descendants("a")
                         where n.Attributes != null && n.Attributes["name"] != null
                          && n.Attributes["name"].Value == "PageNav" select n).FirstOrDefault();

          // Without a PageNav anchor the maximum is 1. Otherwise the regex keeps only the digits
          // between its two literal characters, so "…共7页" gives 7. Any text after the second
          // character is left in place and makes int.Parse throw.
          _maxPage = pageTag == null ? 1 : int.Parse(Regex.Replace(pageTag.ParentNode.FirstChild.InnerText, @".*?共(\d+)页", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline));


          // With one page, both messages send true, so the previous and next buttons are disabled.
          Messenger.Default.Send(_curPage == _maxPage, "IsLastPage");
          Messenger.Default.Send(_curPage == 1, "IsFirstPage");
          IsLogin();

        });



        // Raised right after the request starts, before the callback has filled the list.
        RaisePropertyChanged("CurPage");

      }
    }
    #endregion
  }
}
