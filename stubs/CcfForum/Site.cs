// Stand-in for the forum server: its pages and posts, computed from the state in memory, in the
// shapes the client's parsers read (div classes titlebg, oldwindowbg, thread, windowbg, windowbg2,
// "共N页" beside a PageNav anchor, errors in td.alt1 or p.quote, redirects with Location).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CcfForum
{
    public class Site
    {
        private readonly Seed data;
        private readonly string dir;
        private readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
        private readonly List<(string Board, string Title, List<int> Threads)> searches = new List<(string, string, List<int>)>();

        public Site(Seed data, string dir)
        {
            this.data = data;
            this.dir = dir;
        }

        public Response Handle(string method, Uri url, string body, string cookie)
        {
            var parts = url.AbsolutePath.Trim('/').Split('/');
            if (parts.Length != 2 || (parts[0] != "bbs" && parts[0] != "live")) return new Response { Status = 404 };
            var board = parts[0];
            var q = Parse(url.Query.TrimStart('?'));
            var form = Parse(body);
            var token = (cookie ?? string.Empty).Split(';').Select(c => c.Trim()).FirstOrDefault(c => c.StartsWith("bbsessionhash="));
            sessions.TryGetValue(token?.Substring(14) ?? string.Empty, out var user);
            var page = q.TryGetValue("page", out var p) && int.TryParse(p, out var n) ? Math.Max(1, n) : 1;
            switch (parts[1])
            {
                case "index.php": return Index(board);
                case "forumdisplay.php": return ForumDisplay(board, Int(q, "f"), page);
                case "showthread.php": return ShowThread(board, Int(q, "t"), Int(q, "p"), page);
                case "login.php": return Login(form);
                case "newthread.php": return NewPost(board, user, Int(form, "f"), 0, Get(form, "subject"), Get(form, "message"));
                case "newreply.php": return NewPost(board, user, 0, Int(form, "t"), null, Get(form, "message"));
                case "subscription.php": return Subscriptions(board, user, page);
                case "attachment.php": return Attachment(Int(q, "attachmentid"));
                case "search.php":
                    if (Get(q, "do") == "process") return Search(board, user, Get(form, "query"));
                    if (Get(q, "do") == "getnew") return GetNew(board, user);
                    return Results(board, Int(q, "searchid"), Int(q, "pp"), page);
            }
            return new Response { Status = 404 };
        }

        private static Dictionary<string, string> Parse(string s) =>
            s.Split('&').Where(x => x.Length > 0).Select(x => x.Split(new[] { '=' }, 2))
             .GroupBy(x => x[0]).ToDictionary(g => g.Key, g => Uri.UnescapeDataString((g.First().Length > 1 ? g.First()[1] : string.Empty).Replace('+', ' ')));
        private static string Get(Dictionary<string, string> d, string key) => d.TryGetValue(key, out var v) ? v : string.Empty;
        private static int Int(Dictionary<string, string> d, string key) => int.TryParse(Get(d, key), out var v) ? v : 0;

        private static Response Html(string body) => new Response { Body = Encoding.UTF8.GetBytes("<html><head><meta charset=\"utf-8\"></head><body>\n" + body + "\n</body></html>") };
        private static Response Redirect(string location) => new Response { Status = 302, Location = location };
        private static Response Error(string message) => Html("<table><tr><td class=\"alt1\">" + message + "</td></tr></table>");
        private static Response Notice(string message) => Html("<div class=\"panel\"><p class=\"quote\">" + message + "</p></div>");

        private IEnumerable<Post> PostsOf(Thread t) => data.Posts.Where(x => x.Thread == t.Id).OrderBy(x => x.Id);
        private Forum ForumOf(Thread t) => data.Forums.First(f => f.Id == t.Forum);
        private int Pages(int count) => Math.Max(1, (count + data.PageSize - 1) / data.PageSize);

        private static string PageNav(int page, int pages) =>
            pages > 1 ? "<div>第" + page + "页 共" + pages + "页<a name=\"PageNav\"></a></div>\n" : string.Empty;

        /// <summary>A thread row: title link, the links to its pages when it has more than one, then its author.</summary>
        private string ThreadRow(Thread t)
        {
            var posts = PostsOf(t).ToList();
            var pages = Pages(posts.Count);
            var span = pages > 1
                ? "<span>" + string.Join(" ", Enumerable.Range(1, pages).Select(i => "<a href=\"showthread.php?t=" + t.Id + "&amp;page=" + i + "\">" + i + "</a>")) + "</span>"
                : string.Empty;
            return "<div class=\"thread\"><a href=\"showthread.php?t=" + t.Id + "\">" + t.Title + "</a>" + span + "</div>\n" +
                   "<div class=\"windowbg\">" + WebUtility.HtmlEncode(posts.First().Author) + "</div>\n";
        }

        private string ThreadList(IEnumerable<Thread> threads, int page, int perPage)
        {
            var list = threads.ToList();
            var pages = Math.Max(1, (list.Count + perPage - 1) / perPage);
            return string.Concat(list.Skip((page - 1) * perPage).Take(perPage).Select(ThreadRow)) + PageNav(page, pages);
        }

        private Response Index(string board)
        {
            var sb = new StringBuilder();
            foreach (var category in data.Forums.Where(f => f.Board == board && f.Parent == 0).GroupBy(f => f.Category))
            {
                sb.Append("<div class=\"titlebg\"><a href=\"index.php\">").Append(category.Key).Append("</a></div>\n");
                foreach (var f in category)
                    sb.Append("<div class=\"oldwindowbg\"><a href=\"forumdisplay.php?f=").Append(f.Id).Append("\">").Append(f.Name).Append("</a></div>\n");
            }
            return Html(sb.ToString());
        }

        private Response ForumDisplay(string board, int id, int page)
        {
            var forum = data.Forums.FirstOrDefault(f => f.Id == id && f.Board == board);
            if (forum == null) return Error("无效的论坛。");
            var sb = new StringBuilder();
            foreach (var child in data.Forums.Where(f => f.Parent == id))
                sb.Append("<div class=\"oldtitlebg\"><a href=\"forumdisplay.php?f=").Append(child.Id).Append("\">").Append(child.Name).Append("</a></div>\n");
            var threads = data.Threads.Where(t => t.Forum == id).OrderByDescending(t => PostsOf(t).Max(x => x.Date));
            return Html(sb + ThreadList(threads, page, data.PageSize));
        }

        /// <summary>By thread id, or by post id: then the page holding that post unless a later page is asked for.</summary>
        private Response ShowThread(string board, int threadId, int postId, int page)
        {
            var post = data.Posts.FirstOrDefault(x => x.Id == postId);
            var thread = data.Threads.FirstOrDefault(t => t.Id == (post != null ? post.Thread : threadId));
            if (thread == null || ForumOf(thread).Board != board) return Error("无效的主题。");
            var posts = PostsOf(thread).ToList();
            if (post != null && page == 1) page = posts.IndexOf(post) / data.PageSize + 1;
            var sb = new StringBuilder();
            sb.Append("<div class=\"titlebg\"><a href=\"forumdisplay.php?f=").Append(thread.Forum).Append("\">").Append(ForumOf(thread).Name).Append("</a>>").Append(thread.Title).Append("</div>\n");
            foreach (var x in posts.Skip((page - 1) * data.PageSize).Take(data.PageSize))
            {
                sb.Append("<div class=\"windowbg2\">").Append(WebUtility.HtmlEncode(x.Author)).Append("</div>");
                sb.Append("<div class=\"post\">").Append(x.Html).Append("</div>");
                var files = x.Attachments.Select(a => data.Attachments.First(f => f.Id == a)).ToList();
                if (files.Count > 0)
                {
                    sb.Append("<div><fieldset class=\"fieldset\"><legend>附件</legend>");
                    foreach (var f in files.Where(IsImage))
                        sb.Append("<img class=\"attach\" src=\"attachment.php?attachmentid=").Append(f.Id).Append("&amp;stc=1&amp;thumb=1\" />");
                    sb.Append("<table>");
                    foreach (var f in files.Where(f => !IsImage(f)))
                        sb.Append("<tr><td>文件</td><td><a href=\"attachment.php?attachmentid=").Append(f.Id).Append("&amp;d=1\">").Append(WebUtility.HtmlEncode(f.Name)).Append("</a></td></tr>");
                    sb.Append("</table></fieldset></div>");
                }
                sb.Append("<a href=\"newreply.php?do=newreply&p=").Append(x.Id).Append("\">回复</a>\n");
            }
            return Html(sb + PageNav(page, Pages(posts.Count)));
        }

        private static bool IsImage(Attachment f) => new[] { ".png", ".jpg", ".gif" }.Contains(Path.GetExtension(f.File).ToLowerInvariant());

        private Response Login(Dictionary<string, string> form)
        {
            var user = data.Users.FirstOrDefault(u => u.Name == Get(form, "vb_login_username") && u.Password == Get(form, "vb_login_password"));
            if (user == null) return Error("您输入了错误的用户名或密码。");
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = user;
            var r = Html("<p>感谢您登录，" + WebUtility.HtmlEncode(user.Name) + "。</p><a href=\"index.php\">如果您的浏览器不支持自动跳转请点击这里</a>");
            r.Cookie = "bbsessionhash=" + token + "; path=/";
            return r;
        }

        /// <summary>A new thread (forum id and subject) or a reply (thread id); the text comes as typed and is HTML-encoded here.</summary>
        private Response NewPost(string board, User user, int forumId, int threadId, string subject, string message)
        {
            if (user == null) return Error("对不起，您没有权限访问此页面。");
            Thread thread;
            if (subject != null)
            {
                if (!data.Forums.Any(f => f.Id == forumId && f.Board == board)) return Error("无效的论坛。");
                if (subject.Trim().Length == 0) return Error("请输入主题。");
                thread = new Thread { Id = data.Threads.Max(t => t.Id) + 1, Forum = forumId, Title = WebUtility.HtmlEncode(subject) };
            }
            else
            {
                thread = data.Threads.FirstOrDefault(t => t.Id == threadId && ForumOf(t).Board == board);
                if (thread == null) return Error("无效的主题。");
            }
            if (message.Trim().Length < 5) return Error("您输入的信息太短，至少需要 5 个字符。");
            if (subject != null) data.Threads.Add(thread);
            var post = new Post { Id = data.Posts.Max(x => x.Id) + 1, Thread = thread.Id, Author = user.Name, Date = DateTime.Now, Html = WebUtility.HtmlEncode(message).Replace("\n", "<br />") };
            data.Posts.Add(post);
            return Redirect("showthread.php?p=" + post.Id + "#post" + post.Id);
        }

        private Response Search(string board, User user, string query)
        {
            if (user == null) return Error("对不起，您没有权限访问此页面。");
            var keyword = query.Trim();
            if (keyword.Length == 0) return Error("请输入要搜索的关键字。");
            var found = data.Threads.Where(t => ForumOf(t).Board == board && WebUtility.HtmlDecode(t.Title).IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0).Select(t => t.Id).ToList();
            if (found.Count == 0) return Error("对不起，没有找到匹配的结果。请尝试其他关键词。");
            searches.Add((board, "搜索结果：" + WebUtility.HtmlEncode(keyword), found));
            return Redirect("search.php?searchid=" + searches.Count);
        }

        private Response GetNew(string board, User user)
        {
            if (user == null) return Notice("对不起，您没有权限访问此页面。");
            var found = data.Threads.Where(t => ForumOf(t).Board == board && PostsOf(t).Any(x => x.Date > user.LastVisit)).Select(t => t.Id).ToList();
            if (found.Count == 0) return Notice("自您上次访问以来没有新帖子。");
            searches.Add((board, "新帖", found));
            return Redirect("search.php?searchid=" + searches.Count);
        }

        /// <summary>A search's threads, pp a page, but never more than the forum's page size.</summary>
        private Response Results(string board, int id, int perPage, int page)
        {
            if (id < 1 || id > searches.Count || searches[id - 1].Board != board) return Error("无效的搜索。");
            var s = searches[id - 1];
            var size = perPage > 0 ? Math.Min(perPage, data.PageSize) : data.PageSize;
            return Html("<div class=\"titlebg\">" + s.Title + "</div>\n" + ThreadList(s.Threads.Select(t => data.Threads.First(x => x.Id == t)), page, size));
        }

        private Response Subscriptions(string board, User user, int page)
        {
            if (user == null) return Error("对不起，您没有权限访问此页面。");
            var threads = user.Subscriptions.Select(id => data.Threads.First(t => t.Id == id)).Where(t => ForumOf(t).Board == board);
            return Html("<div class=\"titlebg\">订阅的主题</div>\n" + ThreadList(threads, page, data.PageSize));
        }

        private Response Attachment(int id)
        {
            var f = data.Attachments.FirstOrDefault(a => a.Id == id);
            if (f == null) return Error("无效的附件。");
            var ext = Path.GetExtension(f.File).ToLowerInvariant();
            return new Response
            {
                ContentType = ext == ".png" ? "image/png" : ext == ".jpg" ? "image/jpeg" : ext == ".gif" ? "image/gif" : "application/octet-stream",
                Body = File.ReadAllBytes(Path.Combine(dir, f.File))
            };
        }
    }
}
