/*
 * Loads the subscribed-thread list one page at a time. Setting CurPage clears ThreadList and
 * requests subscription.php for that page with the current Type. The callback parses thread divs
 * into ThreadModel items, reads the page count from the PageNav block and broadcasts first-page
 * and last-page flags through the messenger. Type must be set before CurPage, because the setter
 * reads it when the request is built.
 */
using System;
using System.Collections.ObjectModel;
using Melleto.CcfClient.Common;
using Melleto.CcfClient.Model;
using GalaSoft.MvvmLight.Messaging;
using HtmlAgilityPack;
using System.Linq;
using System.Text.RegularExpressions;

namespace Melleto.CcfClient.ViewModel
{
    /// <summary>
    /// This class contains properties that the favorite View can data bind to.
    /// </summary>
    public class FavoriteViewModel : ViewBase
    {
        private int _type;
        private ObservableCollection<ThreadModel> _threadList;
        /// <summary>
        /// Only changed through CurPage, and only when the new value is between 1 and _maxPage.
        /// </summary>
        private int _curPage;
        /// <summary>
        /// Updated only after a page has loaded, so a page above the last known count is refused;
        /// before any load only page 1 is accepted.
        /// </summary>
        private int _maxPage;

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

        public int CurPage
        {
            get
            {
                return _curPage;
            }
            set
            {
                // Out-of-range values are dropped silently: no request is made and no change is
                // raised.
                if (value < 1 || value > _maxPage)
                {
                    return;
                }
                _curPage = value;
                // The old rows go right away, so the list is empty until the reply arrives.
                ThreadList.Clear();
                var page = _curPage;
                CcfInstance.Instance.GetHttpHtml(Type, "subscription.php?do=viewsubscription&daysprune=-1&folderid=all&page=" + _curPage, (location, html) =>
                {
                    // A reply for a page left before it came is dropped, so two pages never mix.
                    if (page != _curPage) return;
                    var doc = new HtmlDocument();
                    doc.LoadHtml(html);
                    var threadNodes = doc.DocumentNode.Descendants("div").Where(n => n.Attributes != null && n.Attributes["class"] != null && (
                        n.Attributes["class"].Value == "thread_new" || n.Attributes["class"].Value == "thread_lock" || n.Attributes["class"].Value == "thread"
                        || n.Attributes["class"].Value == "thread_moved" || n.Attributes["class"].Value == "sticky"));
                    foreach (var thread in threadNodes)
                    {
                        var subject = thread.Element("a");
                        var threadModel = new ThreadModel();
                        // The id is the href with "showthread.php?t=" removed:
                        // "showthread.php?t=5678" becomes "5678".
                        threadModel.Id = subject.Attributes["href"].Value.Replace("showthread.php?t=", "");
                        threadModel.Name = HttpUtility.HtmlDecode(subject.InnerText);
                        threadModel.Type = Type;
                        // Siblings are scanned forward to the first div with class windowbg; if
                        // none is found, Author stays null.
                        for (var userNode = thread.NextSibling; userNode != null; userNode = userNode.NextSibling)
                        {
                            if (userNode.Name == "div" && userNode.Attributes != null && userNode.Attributes["class"] != null && userNode.Attributes["class"].Value == "windowbg")
                            {
                                threadModel.Author = HttpUtility.HtmlDecode(userNode.InnerText.Trim());
                                break;
                            }
                        }
                        // Multi is the last link in the span, HTML-decoded, with the thread prefix
                        // removed: for id 5678, "showthread.php?t=5678&amp;page=7" decodes and
                        // becomes "7". It stays null when there is no span.
                        var span = thread.Element("span");
                        if (span != null)
                            threadModel.Multi =
                                HttpUtility.HtmlDecode(
                                    span.Elements("a")
                                        .Last()
                                        .Attributes["href"].Value)
                                    .Replace("showthread.php?t=" + threadModel.Id + "&page=", "");
                        ThreadList.Add(threadModel);
                    }

                    var pageTag = doc.DocumentNode.Descendants("a").Where(
                        n =>
                        n.Attributes != null && n.Attributes["name"] != null &&
                        n.Attributes["name"].Value == "PageNav")
                        .FirstOrDefault();
                    // The page count comes from the first child of the PageNav anchor's parent,
                    // keeping the digits between 共 and 页: text ending in "共12页" gives 12. Without
                    // a PageNav anchor the count is 1.
                    _maxPage = pageTag != null
                                   ? Int32.Parse(Regex.Replace(pageTag.ParentNode.FirstChild.InnerText, ".*?共(\\d+)页",
                                                               "$1",
                                                               RegexOptions.IgnoreCase | RegexOptions.Singleline))
                                   : 1;
                    // Sent after _maxPage is known: on page 1 of 1, both flags are true.
                    Messenger.Default.Send(_curPage == _maxPage, "IsLastPage");
                    Messenger.Default.Send(_curPage == 1, "IsFirstPage");

                    base.IsLogin();
                });

                // Raised as soon as the request starts, before any rows arrive.
                RaisePropertyChanged("CurPage");
            }
        }


        /// <summary>
        /// Initializes a new instance of the FavoriteViewModel class.
        /// </summary>
        public FavoriteViewModel()
        {
            // The list exists from construction, so the first CurPage set can Clear and fill it.
            _type = 0;
            _curPage = 1;
            _maxPage = 1;
            _threadList = new ObservableCollection<ThreadModel>();
        }

        /// <summary>
        /// Plain setter with no change notification; it is read at request time and copied onto
        /// each ThreadModel.
        /// </summary>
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
    }
}
