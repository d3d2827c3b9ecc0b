using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Navigation;

using GalaSoft.MvvmLight.Messaging;
using HtmlAgilityPack;
using Microsoft.Phone.Controls;

using Melleto.CcfClient.Common;

namespace Melleto.CcfClient.View
{
    /// <summary>
    /// Base for every page: each instance subscribes to the shared "IsLogin" message, so any page
    /// alive at send time reacts. "NavigationRequest" is carried out by one page only, the one
    /// shown last, also for the pages that are not a PageBase.
    /// </summary>
    public class PageBase : PhoneApplicationPage
    {
        private static PageBase navigator;

        public PageBase()
        {
            Messenger.Default.Register<bool>(this, "IsLogin", IsLogin);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The message payload is a page name plus query string relative to /View/, e.g.
            // "ThreadView.xaml?id=5&type=1". The page shown before unregisters, so one request
            // navigates once however many pages are alive.
            if (navigator != null)
                Messenger.Default.Unregister<string>(navigator, "NavigationRequest");
            navigator = this;
            Messenger.Default.Register<string>(this, "NavigationRequest", s => NavigationService.Navigate(new Uri("/View/" + s, UriKind.Relative)));
        }

        /// <summary>
        /// Called on each "IsLogin" message; pages override it to react to login state, the base
        /// does nothing.
        /// </summary>
        protected virtual void IsLogin(bool isLogin)
        {
        }


        /// <summary>
        /// Asks the forum for new posts and opens the search page with the returned search id;
        /// login is required first.
        /// </summary>
        protected void GetNewThread(int type)
        {
            if (!CcfInstance.Instance.IsLogin) {
                AlertHelper.Alert("未登录用户没有权限", 2000);
                return;
            }

            CcfInstance.Instance.GetHttpHtml(type, "search.php?do=getnew", (location, html) =>
            {
                if (!string.IsNullOrEmpty(location))
                {
                    // Keeps only the digits after "searchid=", e.g. "...search.php?searchid=123&pp=25"
                    // gives "123".
                    string id = Regex.Replace(location, @".*?searchid=(\d+).*", "$1", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    Messenger.Default.Send<string>("SearchView.xaml?id=" + id + "&type=" + type, "NavigationRequest");
                }
                else
                {
                    // An empty first value means no search id came back, so the page body is
                    // parsed for the forum's message.
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(html);

                    // The forum's message sits in a p with class "quote"; without one a generic
                    // failure text is shown.
                    var node = doc.DocumentNode.Descendants("p").Where(n => n.Attributes != null && n.Attributes["class"] != null && n.Attributes["class"].Value == "quote").FirstOrDefault();
                    if (node != null)
                        AlertHelper.Alert(node.InnerText, 2000);
                    else
                        AlertHelper.Alert("搜索失败，未知错误", 2000);
                }
                
            });
        }
    }
}
