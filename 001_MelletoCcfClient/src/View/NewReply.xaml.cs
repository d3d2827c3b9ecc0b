/*
 * Reply page: on navigation it reads the type, thread id, subject and author from the query string
 * and shows App.ReplyPostHtml through PostHtmlConverter. The post button form-posts the typed
 * message to newreply.php through CcfInstance. A non-empty redirect location counts as success;
 * the post id is pulled from it and the app navigates to ThreadView through the messenger.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Coding4Fun.Phone.Controls;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Melleto.CcfClient.Common;
using System.Collections.Generic;

namespace Melleto.CcfClient.View
{
    public partial class NewReply : PhoneApplicationPage
    {
        /// <summary>
        /// Passed to PostHttpData and forwarded to ThreadView; stays 0 unless the query string
        /// carries type.
        /// </summary>
        private int type;
        /// <summary>
        /// Sent as the t form field; stays 0 if the query string has no id.
        /// </summary>
        private int thread;

        public NewReply()
        {
            InitializeComponent();

            type = 0;
        }

        // 当导航到此页时执行。
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            if (NavigationContext.QueryString.Keys.Contains("type"))
            {
                // Int32.Parse throws on a missing or non-numeric value, so type and id must be
                // digit strings.
                type = Int32.Parse(NavigationContext.QueryString["type"]);
            }
            if (NavigationContext.QueryString.Keys.Contains("id"))
            {
                thread = Int32.Parse(NavigationContext.QueryString["id"]);
            }
            if (NavigationContext.QueryString.Keys.Contains("subject"))
            {
                this.reSubject.Text = NavigationContext.QueryString["subject"];
            }
            if (NavigationContext.QueryString.Keys.Contains("author"))
            {
                this.reAuthor.Text = NavigationContext.QueryString["author"];
            }

            // When no reply HTML is stored, reMessage keeps its current content.
            if (App.ReplyPostHtml != null)
            {
                this.reMessage.Content = new Model.PostHtmlConverter().Convert(App.ReplyPostHtml, typeof(List<HtmlAgilityPack.HtmlNode>),null,null);
            }

        }

        private void aboutMenu_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send("About.xaml", "NavigationRequest");
        }

        private void appbarPostBtn_Click(object sender, EventArgs e)
        {
            var message = this.txtMessage.Text;
            if (string.IsNullOrEmpty(message))
            {
                AlertHelper.Alert("请输入回复内容");
                return;
            }
            // The message is form-encoded before posting; quick-reply mode is sent with wysiwyg
            // set to 0.
            CcfInstance.Instance.PostHttpData(type, "newreply.php", "do=postreply&fromquickreply=1&t=" + thread + "&wysiwyg=0&message=" + HttpUtility.UrlEncode(message)
                , (location, html) =>
                {
                    // Success is judged only by a non-empty location. The regex keeps the digits
                    // after the first "p=", so "showthread.php?p=1234#post1234" gives 1234; with
                    // no such match the string is unchanged and Int32.Parse throws.
                    if (!string.IsNullOrEmpty(location))
                    {
                        int id = Int32.Parse(Regex.Replace(location, ".*?p=(\\d+).*", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                        AlertHelper.Alert("回复发表成功", 1500, () =>
                        {
                            // Runs from the alert's callback; the subject is URL-encoded, and
                            // replay=true is added to the ThreadView query.
                            Messenger.Default.Send("ThreadView.xaml?type=" +type+"&name=" + HttpUtility.UrlEncode(this.reSubject.Text) + "&pid=" + id + "&replay=true", "NavigationRequest");
                        });
                    }
                    else
                    {
                        AlertHelper.Alert("主题发表失败，内容过短");
                    }

                });
        }

    }
}
