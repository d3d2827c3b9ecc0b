using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using Melleto.Tests;
using Xunit;

namespace Melleto.CcfClient.Tests
{
    /// <summary>The forum stand-in on a free loopback port, and the client on the stand-in phone pointed at it by the proxy setting.</summary>
    internal sealed class Forum : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can kill the forum process.
        /// </summary>
        private readonly Process process;
        public int Port { get; }

        /// <summary>
        /// Port 0 is passed as the argument, and the forum's real port is read back from the first
        /// line it writes: the text between the first and second colon is parsed, so a line such as
        /// "port:5123" gives 5123. ReadLine blocks until that line arrives, so Port is set before
        /// any client is made.
        /// </summary>
        public Forum()
        {
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(PhoneSession.Built("stubs/CcfForum", "CcfForum"));
            info.ArgumentList.Add("0");
            process = Process.Start(info);
            Port = int.Parse(process.StandardOutput.ReadLine().Split(':')[1]);
        }

        /// <summary>
        /// A given storage is handed to the new session, so a second client can start on an earlier
        /// session's storage, as the credentials test does; the http_proxy pair points the client
        /// at this forum's port.
        /// </summary>
        public PhoneSession Client(string storage = null) =>
            new PhoneSession("001_MelletoCcfClient", "Melleto.CcfClient", storage, ("http_proxy", "http://127.0.0.1:" + Port));

        /// <summary>Another member of the forum posts, straight to the forum.</summary>
        public void Post(string board, string page, string form)
        {
            // Both requests share one cookie container, so the cookie set by the login goes out
            // with the post. Redirects are not followed, and the form is sent as given, so callers
            // encode it themselves, as with %26 for & in the search test.
            var cookies = new CookieContainer();
            using (var http = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }))
            {
                var site = "http://127.0.0.1:" + Port + "/" + board + "/";
                Send(http, site + "login.php?do=login", "do=login&vb_login_username=melleto&vb_login_password=ccf2026");
                Send(http, site + page, form);
            }
        }

        /// <summary>
        /// Blocks on Result and disposes the response unread. The status code is not checked, so a
        /// failed post shows up only when a later assertion misses its text.
        /// </summary>
        private static void Send(HttpClient http, string url, string form) =>
            http.PostAsync(url, new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Dispose();

        /// <summary>
        /// The login test calls this partway through, so that the client's next request finds no
        /// forum.
        /// </summary>
        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }

    public class ClientTests
    {
        /// <summary>
        /// Starts from a page showing the 用户登录 button and returns the text after the login tap; by
        /// default it uses the password these tests expect the forum to accept.
        /// </summary>
        private static string LogIn(PhoneSession p, string password = "ccf2026")
        {
            p.Send("tap 用户登录");
            p.Send("type txtUsername melleto");
            p.Send("type txtPassword " + password);
            return p.Send("tap 登录");
        }

        /// <summary>
        /// Starts from the main page, opens the C/C++ forum and then the thread C++ 指针问题.
        /// </summary>
        private static string ReadThread(PhoneSession p)
        {
            p.Send("tap C/C++");
            return p.Send("tap C++ 指针问题");
        }

        [Fact]
        public void Launch_lists_both_boards_forums_by_category()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                // Each assertion matches a block of rendered lines exactly: <…> marks the selected
                // pivot item, and (off) follows the buttons that the login test later shows
                // without it.
                Assert.Contains("pivot: <技术> | 生活\n      编程语言\n        [C/C++]\n        [Java]\n      开发工具\n        [集成开发环境]", p.Screen);
                Assert.Contains("appbar: [用户登录]  [收藏](off)  [聊天](off)  [设置]", p.Screen);
                Assert.Contains("menu: [刷新]  [最新](off)  [搜索](off)  [关于]", p.Screen);
                var s = p.Send("tap 生活");
                Assert.Contains("pivot: 技术 | <生活>\n      生活\n        [灌水乐园]\n        [二手市场]", s);
                Assert.Contains("page: /View/ForumView.xaml?id=11&type=1", p.Send("tap 灌水乐园"));
                // After launch, each cache folder exists exactly once somewhere under the
                // session's storage.
                foreach (var cache in new[] { "ImageCache", "SmiliesCache" })
                    Assert.Single(System.IO.Directory.GetDirectories(p.Storage, cache, System.IO.SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void Login_checks_its_fields_and_enables_the_login_only_actions()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                // Opening a forum and coming back loads the main page again before the login, and
                // the check after the login below depends on that.
                p.Send("tap C/C++");
                p.Send("back");
                p.Send("tap 用户登录");
                Assert.Contains("toast: 请输入用户名", p.Send("tap 登录"));
                p.Send("type txtUsername melleto");
                Assert.Contains("toast: 请输入密码", p.Send("tap 登录"));
                p.Send("type txtPassword wrong");
                Assert.Contains("toast: 用户名与密码错误", p.Send("tap 登录"));
                p.Send("type txtPassword ccf2026");
                var s = p.Send("tap 登录");
                Assert.Contains("toast: 登录成功，返回首页", s);
                Assert.Contains("page: /View/MainPage.xaml?refer=true", s);
                Assert.Contains("[C/C++]", s);
                Assert.Contains("appbar: [控制面板]  [收藏]  [聊天]  [设置]", s);
                Assert.Contains("menu: [刷新]  [最新]  [搜索]  [关于]", s);
                // The first main page, loaded more than once before the login, now has only the control panel behind button 0.
                p.Send("back");
                s = p.Send("back");
                // The trailing newline shows this is the first main page, without the refer=true
                // query of the page opened after the login.
                Assert.Contains("page: /View/MainPage.xaml\n", s);
                s = p.Send("tap 控制面板");
                Assert.Contains("toast: 敬请期待……", s);
                Assert.Contains("page: /View/MainPage.xaml\n", s);
            }
            // A post to a forum that no longer answers shows the error, and the app goes on.
            var gone = new Forum();
            using (var p = gone.Client())
            {
                p.Send("tap 用户登录");
                p.Send("type txtUsername melleto");
                p.Send("type txtPassword ccf2026");
                gone.Dispose();
                var s = p.Send("tap 登录");
                Assert.Contains("toast: 出现错误：", s);
                // After the error, no progress bar may remain on screen.
                Assert.DoesNotContain("progress bar", s);
            }
        }

        [Fact]
        public void Credentials_are_kept_and_log_in_again_until_a_login_fails()
        {
            using (var f = new Forum())
            using (var first = f.Client())
            {
                LogIn(first);
                // Going back from the main page after the login lands on the login page, which the
                // later steps type into.
                Assert.Contains("page: /View/Login.xaml", first.Send("back"));
                // A second session on the first one's storage starts already logged in, so the
                // saved account is used at startup; it is disposed before the first session goes
                // on.
                using (var again = f.Client(first.Storage))
                    Assert.Contains("appbar: [控制面板]  [收藏]", again.Screen);
                // A wrong password on the login page still on the back stack logs out and forgets the account.
                first.Send("type txtPassword wrong");
                Assert.Contains("toast: 用户名与密码错误", first.Send("tap 登录"));
                using (var again = f.Client(first.Storage))
                    Assert.Contains("appbar: [用户登录]  [收藏](off)", again.Screen);
                // A password with form characters logs in, and again on the next start.
                first.Send("type txtUsername 小明");
                first.Send("type txtPassword c++&java");
                Assert.Contains("toast: 登录成功，返回首页", first.Send("tap 登录"));
                using (var again = f.Client(first.Storage))
                    Assert.Contains("appbar: [控制面板]  [收藏]", again.Screen);
            }
        }

        [Fact]
        public void Forum_pages_threads_and_switches_to_child_forums()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                var s = p.Send("tap C/C++");
                // The first page of the forum lists one thread; the next page shows another, with
                // 上一页 enabled and 下一页 off.
                Assert.Contains("C/C++\n  [子版块](off)\n  - [C++ 指针问题]\n    小明\n    2\n", s);
                Assert.Contains("appbar: [上一页](off)  [发表主题](off)  [收藏](off)  [下一页]", s);
                s = p.Send("tap 下一页");
                Assert.Contains("- [C++ 模板元编程]", s);
                Assert.DoesNotContain("指针问题", s);
                Assert.Contains("appbar: [上一页]  [发表主题](off)  [收藏](off)  [下一页](off)", s);
                p.Send("back");
                s = p.Send("tap Java");
                Assert.Contains("- [Java 入门]", s);
                Assert.Contains("[上一页](off)", s);
                Assert.Contains("[下一页](off)", s);
                p.Send("back");
                s = p.Send("tap 集成开发环境");
                // This forum lists its child forums; 子版块 toggles them, hiding them on the first
                // tap and showing them on the second.
                Assert.Contains("[子版块]\n  - [Visual Studio]\n  - [Eclipse]", s);
                Assert.DoesNotContain("[Visual Studio]", p.Send("tap 子版块"));
                Assert.Contains("[Visual Studio]", p.Send("tap 子版块"));
                s = p.Send("tap Visual Studio");
                // The forum name goes into the page query with its space written as %20.
                Assert.Contains("page: /View/ForumView.xaml?id=4&type=0&name=Visual%20Studio", s);
                Assert.Contains("- [VS 调试技巧]", s);
            }
        }

        [Fact]
        public void Thread_renders_the_post_html_and_attachments_and_pages()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                var s = ReadThread(p);
                // These strings pin how the post's HTML turns into text, down to the markers
                // around bold and italic runs, list numbering, links, the image placeholder and
                // the attachment line, so any change to that rendering breaks them.
                Assert.Contains("  C++ 指针问题\n  - 小明\n    这是一段普通文字。\n    **粗体文字****强调文字**_斜体文字_\n    二级标题\n", s);
                Assert.Contains("      1.  第一项\n      2.  第二项\n      « 要点甲\n      « 要点乙\n", s);
                Assert.Contains("      编译器\n      版本\n      GCC\n      13\n", s);
                Assert.Contains("    「引用的文字」红色文字\n      指针\n      保存地址的变量\n", s);
                Assert.Contains("    参见[Java 入门]，以及[示例网站]\n    [image 1 79x79]\n    附件： sample.zip\n  - 老王\n", s);
                // The thread has a second page, which holds a reply by 小明 and none by 老王.
                Assert.Contains("[下一页]\n", s);
                s = p.Send("tap 下一页");
                Assert.Contains("- 小明\n    第二页的回复。", s);
                Assert.DoesNotContain("老王", s);
            }
        }

        [Fact]
        public void Image_attachment_opens_zooms_and_closes_on_back()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                ReadThread(p);
                var s = p.Send("tap image 1");
                // The popup shows the image at 480x800. A double tap doubles it to 960x1600 and
                // the next one undoes that, while 放大 scales by 1.2, from 480x800 to 576x960, and
                // 缩小 goes back to 480x800.
                Assert.Contains("popup:\n  [放大]\n  [缩小]\n  [imageShow 480x800]", s);
                Assert.Contains("[imageShow 960x1600]", p.Send("doubletap imageShow"));
                Assert.Contains("[imageShow 480x800]", p.Send("doubletap imageShow"));
                Assert.Contains("[imageShow 576x960]", p.Send("tap 放大"));
                Assert.Contains("[imageShow 480x800]", p.Send("tap 缩小"));
                // Back closes the popup first and stays on the thread page.
                s = p.Send("back");
                Assert.DoesNotContain("popup:", s);
                Assert.Contains("page: /View/ThreadView.xaml?id=1", s);
            }
        }

        [Fact]
        public void Link_to_a_forum_thread_opens_it_and_other_links_open_the_browser()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                ReadThread(p);
                // A link to a thread on this forum opens in the app's thread page, here thread 2,
                // while any other link is handed to the web browser with its address.
                var s = p.Send("tap Java 入门");
                Assert.Contains("page: /View/ThreadView.xaml?id=2&type=0", s);
                Assert.Contains("先装好 JDK。", s);
                p.Send("back");
                Assert.Contains("web browser: http://www.example.com/", p.Send("tap 示例网站"));
            }
        }

        [Fact]
        public void New_thread_is_checked_posted_and_opened()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                LogIn(p);
                p.Send("tap 生活");
                p.Send("tap 灌水乐园");
                p.Send("tap 发表主题");
                // Both fields are checked before posting, and a one-character message gets the
                // forum's too-short toast. The subject's &, and the message's markup, + and =,
                // must come back exactly as typed.
                Assert.Contains("toast: 请输入主题和内容", p.Send("tap 发表"));
                p.Send("type txtSubject 新人报到 & 问好");
                p.Send("type txtMessage 短");
                Assert.Contains("toast: 主题发表失败，内容过短", p.Send("tap 发表"));
                p.Send("type txtMessage 大家好，请多关照 <b>谢谢</b> 1+1=2");
                var s = p.Send("tap 发表");
                Assert.Contains("toast: 主题发表成功", s);
                Assert.Contains("  新人报到 & 问好\n  - melleto\n    大家好，请多关照 <b>谢谢</b> 1+1=2", s);
                // Back lands on the forum list, which now includes the new thread.
                Assert.Contains("- [新人报到 & 问好]", p.Send("back"));
                // A thread opened by id after one opened by post id is that thread.
                Assert.Contains("  周末去哪儿玩\n  - 老王\n    去爬山吧。", p.Send("tap 周末去哪儿玩"));
            }
        }

        [Fact]
        public void Reply_quotes_the_first_post_and_opens_the_thread_at_the_new_post()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                LogIn(p);
                p.Send("tap 生活");
                p.Send("tap 灌水乐园");
                p.Send("tap 周末去哪儿玩");
                // The reply page quotes the first post's title, text and author above the message
                // box; tapping 回复 there with the box empty gives a toast.
                var s = p.Send("tap 回复");
                Assert.Contains("  回复\n  周末去哪儿玩\n  去爬山吧。\n  老王\n  textbox txtMessage:", s);
                Assert.Contains("toast: 请输入回复内容", p.Send("tap 回复"));
                p.Send("type txtMessage 我也想去爬山 & 野餐 +1");
                s = p.Send("tap 回复");
                Assert.Contains("toast: 回复发表成功", s);
                // After the reply, the thread opens with the new post last, and back leads to the
                // forum list.
                Assert.Contains("周末去哪儿玩\n  - 老王\n    去爬山吧。\n  - melleto\n    我也想去爬山 & 野餐 +1", s);
                Assert.Contains("page: /View/ForumView.xaml", p.Send("back"));
            }
        }

        [Fact]
        public void Search_needs_login_and_a_keyword_and_shows_the_forums_error_or_the_results()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                LogIn(p);
                // Back from the main page returns to the login page.
                p.Send("back");
                // A wrong password on the login page still on the back stack logs out; the old main page keeps its menu.
                p.Send("type txtPassword wrong");
                p.Send("tap 登录");
                // Back on the main page from before the logout, 搜索 and 最新 still lead on, so the
                // message shown is the forum's own refusal.
                p.Send("back");
                p.Send("tap 搜索");
                p.Send("type txtKeyword c");
                Assert.Contains("toast: 未登录用户没有权限", p.Send("tap 搜索"));
                p.Send("back");
                Assert.Contains("toast: 未登录用户没有权限", p.Send("tap 最新"));
            }
            // A fresh forum and client, logged in, for the keyword checks.
            using (var f = new Forum())
            using (var p = f.Client())
            {
                LogIn(p);
                p.Send("tap 搜索");
                Assert.Contains("toast: 请输入要搜索的关键字", p.Send("tap 搜索"));
                p.Send("type txtKeyword 不存在");
                Assert.Contains("toast: 对不起，没有找到匹配的结果。请尝试其他关键词。", p.Send("tap 搜索"));
                p.Send("type txtKeyword c");
                var s = p.Send("tap 搜索");
                Assert.Contains("page: /View/SearchView.xaml?id=1&type=0", s);
                Assert.Contains("搜索结果：c\n  - [C++ 指针问题]", s);
                // On the first page of results, 上一页 is off and 下一页 leads to more results.
                Assert.Contains("[上一页](off)  [搜索]  [下一页]\n", s);
                s = p.Send("tap 下一页");
                Assert.Contains("- [Eclipse 插件推荐]", s);
                Assert.Contains("page: /View/ThreadView.xaml?id=7", p.Send("tap Eclipse 插件推荐"));
                // A keyword with form characters is searched as typed.
                f.Post("bbs", "newthread.php", "do=postthread&f=2&subject=Tom%20%26%20Jerry&message=%E7%8C%AB%E5%92%8C%E8%80%81%E9%BC%A0%E7%9A%84%E6%95%85%E4%BA%8B");
                p.Send("back");
                p.Send("back");
                p.Send("type txtKeyword Tom & Jerry");
                Assert.Contains("搜索结果：Tom & Jerry\n  - [Tom & Jerry]", p.Send("tap 搜索"));
            }
        }

        [Fact]
        public void New_posts_show_as_a_search_or_the_forums_message()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                LogIn(p);
                // New posts open in the search view; after switching to the 生活 pivot item, the
                // same action shows the forum's no-new-posts message instead.
                var s = p.Send("tap 最新");
                Assert.Contains("page: /View/SearchView.xaml?id=1&type=0", s);
                Assert.Contains("新帖\n  - [Java 入门]", s);
                p.Send("back");
                p.Send("tap 生活");
                Assert.Contains("toast: 自您上次访问以来没有新帖子。", p.Send("tap 最新"));
            }
        }

        [Fact]
        public void Favorites_list_subscriptions_with_paging_and_open_a_thread()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                LogIn(p);
                var s = p.Send("tap 收藏");
                // The first page of favorites shows three subscribed threads, and the fourth is on
                // the next page.
                Assert.Contains("收藏\n  - [C++ 指针问题]\n  - [Java 入门]\n  - [C++ 模板元编程]\n", s);
                Assert.Contains("[上一页](off)  [下一页]  [搜索]", s);
                s = p.Send("tap 下一页");
                Assert.Contains("收藏\n  - [VS 调试技巧]\n", s);
                Assert.Contains("page: /View/ThreadView.xaml?id=5&type=0", p.Send("tap VS 调试技巧"));
            }
        }

        [Fact]
        public void Refresh_reloads_the_main_page_forum_and_thread()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                Assert.Contains("[C/C++]", p.Send("tap 刷新"));
                p.Send("tap Java");
                // Posts made straight to the forum appear only after 刷新: first a new thread in the
                // forum list, then a reply in the thread. The reply's author is melleto because
                // Post logs in with that account.
                f.Post("bbs", "newthread.php", "do=postthread&f=2&subject=Spring%20%E5%85%A5%E9%97%A8&message=%E6%AC%A2%E8%BF%8E%E5%A4%A7%E5%AE%B6%E8%AE%A8%E8%AE%BA");
                Assert.Contains("- [Spring 入门]", p.Send("tap 刷新"));
                p.Send("tap Java 入门");
                f.Post("bbs", "newreply.php", "do=postreply&t=2&message=%E5%B7%B2%E7%BB%8F%E8%A3%85%E5%A5%BD%E4%BA%86");
                Assert.Contains("- melleto\n    已经装好了", p.Send("tap 刷新"));
            }
        }

        [Fact]
        public void About_and_settings_open_and_unfinished_actions_say_so()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                // About and Settings open their pages; after the login, 控制面板 and 聊天 on the main
                // page, and 收藏 on a thread page, only show the not-ready toast.
                Assert.Contains("page: /View/About.xaml\n  关于", p.Send("tap 关于"));
                p.Send("back");
                Assert.Contains("page: /View/Settings.xaml\n  设置", p.Send("tap 设置"));
                p.Send("back");
                LogIn(p);
                Assert.Contains("toast: 敬请期待……", p.Send("tap 控制面板"));
                Assert.Contains("toast: 敬请期待……", p.Send("tap 聊天"));
                ReadThread(p);
                Assert.Contains("toast: 敬请期待……", p.Send("tap 收藏"));
            }
        }

        [Fact]
        public void Closing_cleans_up_and_ends_the_app()
        {
            using (var f = new Forum())
            using (var p = f.Client())
            {
                p.Send("tap C/C++");
                p.Send("back");
                // Back from the main page closes the app, and Exited is then true.
                Assert.Contains("app closed\n", p.Send("back"));
                Assert.True(p.Exited);
            }
        }
    }
}
