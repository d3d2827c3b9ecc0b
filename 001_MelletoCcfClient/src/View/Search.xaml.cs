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
            if (!CcfInstance.Instance.IsLogin)
            {
                AlertHelper.Alert("未登录用户没有权限");
                return;
            }
            string s = txtKeyword.Text;
            if (string.IsNullOrEmpty(s))
            {
                AlertHelper.Alert("请输入要搜索的关键字");
                return;
            }

            CcfInstance.Instance.PostHttpData(type, "search.php?do=process",
                "do=process&titleonly=1&showposts=0&quicksearch=1&s=&query=" + HttpUtility.UrlEncode(s),
                (v, ss) =>
                    {
                        if (!string.IsNullOrEmpty(v))
                        {
                            var sid = Regex.Replace(v, @".*?searchid=(\d+).*", "$1",
                                                        RegexOptions.IgnoreCase | RegexOptions.Singleline);
                            Messenger.Default.Send<string>("SearchView.xaml?id=" + sid + "&type=" + type, "NavigationRequest");
                        }
                        else
                        {
                            var sw = new HtmlDocument();
                            sw.LoadHtml(ss);
                            var doc = (from n in sw.DocumentNode.Descendants("td")
                                       where n.Attributes != null && n.Attributes["class"] != null && n.Attributes["class"].Value == "alt1" 
                                       select n).FirstOrDefault();
                            if (doc != null)
                                AlertHelper.Alert(doc.InnerText);
                            else
                            {
                                AlertHelper.Alert("搜索失败，未知错误");
                            }
                        }
                    });
        } 
    }
}
