/*
 * Holds one forum's thread list and child forums for binding and fills them by scraping the
 * forum's HTML page. Setting CurPage does the work: it checks the page number, clears both lists
 * and requests the page through CcfInstance. The reply is parsed for threads, child forum titles
 * and the page count, and the messenger then reports whether this is the first or last page. Id,
 * Type and Name must be set before CurPage, since they go into the request and into every parsed
 * model.
 */
using System.Collections.ObjectModel;
using Melleto.CcfClient.Model;
using HtmlAgilityPack;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using Melleto.CcfClient.Common;

namespace Melleto.CcfClient.ViewModel
{
    public class ForumViewModel : ViewBase
    {
        public string RandomUrl { get; set; }

        private int _id;
        private int _type;
        private string _name;
        private ObservableCollection<ThreadModel> _threadList;
        private ObservableCollection<ForumModel> _childForum;
        private int _curPage;
        /// <summary>
        /// Starts at 1 and is raised only by a parsed reply, so until the first load finishes only
        /// page 1 passes the CurPage check.
        /// </summary>
        private int _maxPage;
        public ObservableCollection<ThreadModel> ThreadList
        {
            get { return _threadList; }
            set { _threadList = value; RaisePropertyChanged("ThreadList"); }
        }

        public ObservableCollection<ForumModel> ChildForum
        {
            get { return _childForum; }
            set { _childForum = value; RaisePropertyChanged("ChildForum"); }
        }

        private bool _hasChildForum;

        public bool HasChildForum
        {
            get { return _hasChildForum; }
            set { _hasChildForum = value; RaisePropertyChanged("HasChildForum"); }
        }

        private bool _showChildForum;

        public bool ShowChildForum
        {
            get { return _showChildForum; }
            // Setting this also sets ShowThread to the opposite value.
            set { _showChildForum = value; RaisePropertyChanged("ShowChildForum");ShowThread=!value; }
        }

        private bool _showThread;

        public bool ShowThread
        {
            get { return _showThread; }
            set { _showThread = value; RaisePropertyChanged("ShowThread"); }
        }
        public ForumViewModel()
        {
            this._id = 0;
            this._type = 0;
            this._curPage = 1;
            this._maxPage = 1;
            this._name = string.Empty;
            this._hasChildForum = false;
            this._showChildForum = false;
            this._showThread = false;
            this._childForum = new ObservableCollection<ForumModel>();
            this._threadList = new ObservableCollection<ThreadModel>();
            this.RandomUrl = string.Empty;
        }
        public int Id
        {
            get { return this._id; }
            set
            {
                this._id = value;
            }
        }
        public int Type
        {
            get { return this._type; }
            set
            {
                this._type = value;
            }
        }
        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                RaisePropertyChanged("Name");
            }
        }
        
        public int CurPage
        {
            get { return this._curPage; }
            set
            {
                // Out-of-range values are ignored, but the same page is not: with _maxPage 5,
                // setting 6 does nothing, while setting 5 again refetches page 5.
                if (value < 1 || value > this._maxPage) return;
                this._curPage = value;
                this.ThreadList.Clear();
                this.ChildForum.Clear();
                var page = this._curPage;
                CcfInstance.Instance.GetHttpHtml(this.Type, "forumdisplay.php?f=" + this.Id + "&order=desc&page=" + this._curPage+RandomUrl, (location, html) =>
                {
                    // A reply for a page left before it came is dropped, so two pages never mix.
                    if (page != this._curPage) return;
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(html);
                    var threadNodes = doc.DocumentNode.Descendants("div").Where(n => n.Attributes != null && n.Attributes["class"] != null &&
                        (n.Attributes["class"].Value == "thread_new" || n.Attributes["class"].Value == "thread_lock" || n.Attributes["class"].Value == "thread" || n.Attributes["class"].Value == "thread_moved"));
                    // A page with no thread entries is treated as a category page, and the view
                    // switches to its child forums.
                    ShowChildForum = threadNodes.Count() == 0;
                    foreach (HtmlNode hn in threadNodes)
                    {
                        //抓取主题帖
                        var link = hn.Element("a");
                        ThreadModel tm = new ThreadModel();
                        // The id is the href with its prefix removed, so showthread.php?t=42 gives
                        // "42".
                        tm.Id = link.Attributes["href"].Value.Replace("showthread.php?t=", "");
                        tm.Name = HttpUtility.HtmlDecode(link.InnerText);
                        tm.Type = this.Type;
                        // The author comes from the first later sibling div with class windowbg;
                        // if there is none, Author stays unset.
                        for (var userNode = hn.NextSibling; userNode != null; userNode = userNode.NextSibling)
                        {
                            if (userNode.Name == "div" && userNode.Attributes != null && userNode.Attributes["class"] != null && userNode.Attributes["class"].Value == "windowbg")
                            {
                                tm.Author = HttpUtility.HtmlDecode(userNode.InnerText.Trim());
                                break;
                            }
                        }
                        var span = hn.Element("span");
                        if (span != null)
                        {
                            // The span's last link names the thread's last page, so after HTML
                            // decoding, showthread.php?t=42&page=7 gives "7".
                            tm.Multi = HttpUtility.HtmlDecode(span.Elements("a").Last().Attributes["href"].Value).Replace("showthread.php?t=" + tm.Id + "&page=", "");
                        }
                        ThreadList.Add(tm);
                    }

                    var childForumNodes = doc.DocumentNode.Descendants("div").Where(n => n.Attributes != null && n.Attributes["class"] != null &&
                        (n.Attributes["class"].Value == "newtitlebg" || n.Attributes["class"].Value == "oldtitlebg"));
                    HasChildForum = childForumNodes.Count() > 0;
                    foreach (HtmlNode hn in childForumNodes)//标题层
                    {
                        //抓取分类表
                        var link = hn.Element("a");
                        ForumModel fm = new ForumModel();
                        fm.Category = this.Name;
                        fm.Id = link.Attributes["href"].Value.Replace("forumdisplay.php?f=", "");
                        fm.Name = HttpUtility.HtmlDecode(link.InnerText.Trim());
                        fm.Type = this.Type;
                        ChildForum.Add(fm);
                    }

                    var pageTag = doc.DocumentNode.Descendants("a").Where(n => n.Attributes != null && n.Attributes["name"] != null &&
                        n.Attributes["name"].Value == "PageNav").FirstOrDefault();
                    // The count is the number in the "共N页" text of the first child of the PageNav
                    // anchor's parent, so "... 共12页" gives 12. Without that anchor the forum
                    // counts as one page.
                    this._maxPage = pageTag != null ? int.Parse(Regex.Replace(pageTag.ParentNode.FirstChild.InnerText, ".*?共(\\d+)页", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline)) : 1;

                    // Cleared so that only the first request after RandomUrl is set carries it.
                    RandomUrl = string.Empty;


                    // Sent after _maxPage is updated, so page 3 of 3 sends true for IsLastPage and
                    // false for IsFirstPage.
                    Messenger.Default.Send<bool>(this._curPage == this._maxPage, "IsLastPage");
                    Messenger.Default.Send<bool>(this._curPage == 1, "IsFirstPage");

                    IsLogin();

                });
                // Raised at once, before the reply arrives, while both lists are still empty.
                RaisePropertyChanged("CurPage");
            }
        }
    }
}
