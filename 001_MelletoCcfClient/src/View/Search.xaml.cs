/*
 * Search page. It reads the section type and a forum id from the query string, then posts a quick
 * search for the typed keyword. If the server answers with a redirect, its search id leads to the
 * results page through a NavigationRequest message. Otherwise the returned page is scanned for an
 * error message to show.
 */
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Linq;
using HtmlAgilityPack;
using Melleto.CcfClient.Common;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;

namespace Melleto.CcfClient.View
{
    public partial class Search : PhoneApplicationPage
    {
        /// <summary>
        /// Section passed to CcfInstance: 1 selects live, and any other value selects bbs.
        /// </summary>
        private int type;
        private int forum;

        public Search()
        {
            InitializeComponent();
            forum = 0;
            type = 0;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Missing keys leave both values at 0. Keys that are present must hold integers for
            // int.Parse.
            if (NavigationContext.QueryString.Keys.Contains("id"))
            {
                forum = int.Parse(NavigationContext.QueryString["id"]);
            }

            if (NavigationContext.QueryString.Keys.Contains("type"))
            {
                type = int.Parse(NavigationContext.QueryString["type"]);
            }
        }

        private void appbarSearchBtn_Click(object sender, System.EventArgs e)
        {
            // Checks only the cached login flag; no login is attempted here.
            if (!CcfInstance.Instance.IsLogin)
            {
                AlertHelper.Alert("未登录用户没有权限");
                return;
            }
            string keyword = txtKeyword.Text;
            if (string.IsNullOrEmpty(keyword))
            {
                AlertHelper.Alert("请输入要搜索的关键字");
                return;
            }

            // The keyword is URL-encoded into the form body, and the other fields are sent as
            // fixed values.
            CcfInstance.Instance.PostHttpData(type, "search.php?do=process",
                "do=process&titleonly=1&showposts=0&quicksearch=1&s=&query=" + HttpUtility.UrlEncode(keyword),
                (location, html) =>
                    {
                        if (!string.IsNullOrEmpty(location))
                        {
                            // Takes the digits after searchid= from the redirect. For example,
                            // search.php?searchid=42 gives 42. If the pattern does not match, the
                            // location is passed on unchanged.
                            var sid = Regex.Replace(location, @".*?searchid=(\d+).*", "$1",
                                                        RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            Messenger.Default.Send<string>("SearchView.xaml?id=" + sid + "&type=" + type, "NavigationRequest");
                        }
                        else
                        {
                            var doc = new HtmlDocument();
                            doc.LoadHtml(html);
                            // The first td with class alt1 is taken as the server's message.
                            var errorNode = (from n in doc.DocumentNode.Descendants("td")
                                             where n.Attributes != null && n.Attributes["class"] != null && n.Attributes["class"].Value == "alt1" 
                                             select n).FirstOrDefault();
                            if (errorNode != null)
                                AlertHelper.Alert(errorNode.InnerText);
                            else
                            {
                                AlertHelper.Alert("搜索失败，未知错误");
                            }
                        }
                    });
        } 
    }
}
