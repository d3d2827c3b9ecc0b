/*
 * Loads one page of a forum thread and turns its HTML into PostModel objects for binding. Setting
 * CurPage starts a load: it clears the posts and the shared App.AttachList, requests
 * showthread.php through CcfInstance, and fills PostList from the reply. Each post is cut from the
 * flat HTML by walking the siblings after a "windowbg2" div, which are sorted into body nodes,
 * attachment records and the reply link carrying the post id. The page count is then recorded, and
 * first-page, last-page and login-state messages are broadcast.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

using GalaSoft.MvvmLight.Messaging;
using HtmlAgilityPack;

using Melleto.CcfClient.Common;
using Melleto.CcfClient.Model;
using System.Windows;

namespace Melleto.CcfClient.ViewModel
{
    public class ThreadViewModel : ViewBase
    {
        /// <summary>
        /// _id is the thread id and _pid a post id; a positive _pid takes precedence when the
        /// request is built.
        /// </summary>
        private int _id;
        private int _pid;
        private int _type;
        private string _name;
        private string _author;
        private List<HtmlNode> _message;
        /// <summary>
        /// _maxPage starts at 1 and is only updated from a reply, so until the first page loads,
        /// CurPage accepts nothing but 1.
        /// </summary>
        private int _curPage;
        private int _maxPage;
        private ObservableCollection<PostModel> _postList;

        public ObservableCollection<PostModel> PostList
        {
            get { return _postList; }
            set { _postList = value; RaisePropertyChanged("PostList"); }
        }
        /// <summary>
        /// 用来刷新页面缓存
        /// </summary>
        public string RandomUrl { get; set; }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int Pid
        {
            get { return _pid; }
            set { _pid = value; }
        }
        public List<HtmlNode> Message
        {
            get { return _message; }
        }

        public string Author
        {
            get { return _author; }
        }

        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        public ThreadViewModel()
        {
            _id = 0;
            _pid = 0;
            _type = 0;
            _curPage = 1;
            _maxPage = 1;
            _name = string.Empty;
            _postList = new ObservableCollection<PostModel>();
            RandomUrl = string.Empty;
        }

        public int CurPage
        {
            get { return _curPage; }
            set
            {
                // Out-of-range values are ignored silently: nothing is cleared, fetched or
                // notified.
                if (value < 1 || value > _maxPage)
                    return;
                _curPage = value;
                PostList.Clear();
                App.AttachList.Clear();

                // Example: Pid 0, Id 42, page 2 and an empty RandomUrl request
                // "showthread.php?t=42&page=2".
                string url = Pid > 0 ? "p=" + Pid : "t=" + Id;

                var page = _curPage;
                // RandomUrl is appended as-is and reset to empty after a reply, so it only varies
                // the next request.
                CcfInstance.Instance.GetHttpHtml(Type, "showthread.php?" + url + "&page=" + _curPage + RandomUrl, (location, html) =>
                {
                    // A reply for a page left before it came is dropped, so two pages never mix.
                    if (page != _curPage) return;
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(html);

                    // 获取标题
                    var titleHtmlNode = doc.DocumentNode.Descendants("div").Where(n => n.Attributes != null && n.Attributes["class"] != null && n.Attributes["class"].Value == "titlebg").FirstOrDefault();
                    if (titleHtmlNode != null)
                    {                        
                        // The title is the second child of the titlebg div, trimmed, with leading
                        // '>' characters removed and entities decoded; without that div, Name
                        // keeps its old value.
                        Name = HttpUtility.HtmlDecode(titleHtmlNode.ChildNodes[1].InnerText.Trim().TrimStart('>'));
                    }
                    

                    // 获取消息
                    var postNodes = doc.DocumentNode.Descendants("div").Where(n => n.Attributes != null && n.Attributes["class"] != null && n.Attributes["class"].Value == "windowbg2");
                    

                    // No post divs means the thread is missing: the alert is shown, PostList stays
                    // empty, and neither the page count nor the page messages are updated.
                    if (postNodes.Count() == 0) {
                        AlertHelper.Alert("主题不存在", 2000);
                        return;
                    }

                    int i = 0;

                    foreach (HtmlNode node in postNodes)
                    {
                        PostModel post = new PostModel();
                        post.Type = Type;
                        post.Author = HttpUtility.HtmlDecode(node.InnerText.Trim());
                        post.Html = new HtmlModel { ForumType = Type, HtmlList = new List<HtmlNode>() };
                        post.Attach = new List<AttachModel>();


                        // The walk stops at the next windowbg2 sibling or at the end of the
                        // siblings, so each post owns only the nodes between its header and the
                        // next one.
                        for (var hn = node.NextSibling; hn != null
                            && (hn.Attributes == null || (hn.Attributes["class"] == null || hn.Attributes["class"].Value != "windowbg2"));
                            hn = hn.NextSibling)
                        {
                            if (hn.Name == "a" && hn.Attributes != null && hn.Attributes["href"] != null
                                   && hn.Attributes["href"].Value.StartsWith("newreply.php?do=newreply"))
                            {
                                // For example, href "newreply.php?do=newreply&p=123" gives Id
                                // "123"; the reply link also ends the post, so nodes after it are
                                // not collected.
                                post.Id = hn.Attributes["href"].Value.Replace("newreply.php?do=newreply&p=", "");
                                break;
                            }
                            else if (hn.Name == "div" && hn.HasChildNodes)
                            {
                                // A div with a direct fieldset child of class fieldset is an
                                // attachment block: it yields AttachModel records and is left out
                                // of the body nodes.
                                if (hn.ChildNodes.Where(n => n.Name == "fieldset" && n.Attributes != null && n.Attributes["class"] != null && n.Attributes["class"].Value == "fieldset").Count() > 0)
                                {
                                    var img = hn.Descendants("img").Where(n => n.Attributes != null && n.Attributes["class"] != null && n.Attributes["class"].Value == "attach");
                                    foreach (HtmlNode imgNode in img)
                                    {
                                        string attachUrl = HttpUtility.HtmlDecode(imgNode.Attributes["src"].Value);
                                        // Only the digits after attachmentid= are kept, e.g.
                                        // "attachment.php?attachmentid=77&d=1" gives 77; without a
                                        // match, Replace returns the URL unchanged and int.Parse
                                        // throws.
                                        int fileId = int.Parse(Regex.Replace(attachUrl, @".*?attachmentid=(\d+).*", "$1", RegexOptions.Singleline | RegexOptions.IgnoreCase));
                                        post.Attach.Add(new AttachModel
                                        {
                                            Id = fileId,
                                            ForumType = Type,
                                            Type = "IMAGE",
                                            Url = attachUrl,
                                        });
                                    }

                                    var file = hn.Descendants("tr");
                                    foreach (HtmlNode fileNode in file)
                                    {
                                        // For each table row, the first child of its second child
                                        // is taken as the file link, and that link's text as the
                                        // file name.
                                        var tdNode = fileNode.ChildNodes[1].ChildNodes[0];
                                        string attachUrl = HttpUtility.HtmlDecode(tdNode.Attributes["href"].Value);
                                        int fileId = int.Parse(Regex.Replace(attachUrl, @".*?attachmentid=(\d+).*", "$1", RegexOptions.Singleline | RegexOptions.IgnoreCase));
                                        post.Attach.Add(new AttachModel
                                        {
                                            Id = fileId,
                                            Type = "FILE",
                                            ForumType = Type,
                                            Name = tdNode.InnerText.Trim(),
                                            Url = attachUrl
                                        });
                                    }
                                    continue;
                                }
                            }
                            post.Html.HtmlList.Add(hn);
                        }

                        // Only the first post of the page is exposed through Author and Message,
                        // and neither raises a change notification.
                        if (i == 0)
                        {
                            _author = post.Author;
                            _message = post.Html.HtmlList;
                        }

                        PostList.Add(post);
                        i++;
                    }

                    var pageTag = doc.DocumentNode.Descendants("a").Where(n => n.Attributes != null && n.Attributes["name"] != null && n.Attributes["name"].Value == "PageNav").FirstOrDefault();
                    // The count is read from the text of the first child of the PageNav anchor's
                    // parent, e.g. "共12页" gives 12; no anchor means one page.
                    _maxPage = pageTag == null
                        ? 1
                        : int.Parse(Regex.Replace(pageTag.ParentNode.FirstChild.InnerText, @".*?共(\d+)页", "$1", RegexOptions.Singleline | RegexOptions.IgnoreCase));


                    RandomUrl = string.Empty;
                    Messenger.Default.Send<bool>(_curPage == _maxPage, "IsLastPage");
                    Messenger.Default.Send<bool>(_curPage == 1, "IsFirstPage");

                    IsLogin();
                });
                // This fires as soon as the request is sent, before its reply arrives.
                RaisePropertyChanged("CurPage");
            }
        }
    }
}
