/*
 * New-thread page: on navigation it reads the type and forum id from the query string. The post
 * button requires both subject and message, then form-posts them, URL-encoded, to newthread.php
 * through CcfInstance. When the reply carries a redirect location, the new post id is taken from
 * it and the app navigates to ThreadView.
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

namespace Melleto.CcfClient.View
{
    public partial class NewThread : PhoneApplicationPage
    {
        private int type;
        /// <summary>
        /// Sent as the f form field; stays 0 when the query string has no id.
        /// </summary>
        private int forum;

        public NewThread()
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
                type = Int32.Parse(NavigationContext.QueryString["type"]);
            }
            if (NavigationContext.QueryString.Keys.Contains("id"))
            {
                forum = Int32.Parse(NavigationContext.QueryString["id"]);
            }
        }

        private void aboutMenu_Click(object sender, EventArgs e)
        {
            Messenger.Default.Send("About.xaml", "NavigationRequest");
        }

        private void appbarPostBtn_Click(object sender, EventArgs e)
        {
            var subject = this.txtSubject.Text;
            var message = this.txtMessage.Text;
            // Both fields must be non-empty; whitespace-only text passes this check.
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(message))
            {
                AlertHelper.Alert("请输入主题和内容");
                return;
            }
            CcfInstance.Instance.PostHttpData(type, "newthread.php", "do=postthread&f=" + forum + "&subject=" + HttpUtility.UrlEncode(subject) + "&message=" + HttpUtility.UrlEncode(message)
                , (location, html) =>
                {
                    if (!string.IsNullOrEmpty(location))
                    {
                        // Same extraction as the reply page: "showthread.php?p=987" yields 987,
                        // and a location without "p=" followed by digits makes Int32.Parse throw.
                        int id = Int32.Parse(Regex.Replace(location, ".*?p=(\\d+).*", "$1", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                        AlertHelper.Alert("主题发表成功", 1500, () =>
                        {
                            // Unlike the reply page, the ThreadView query here carries no replay
                            // flag.
                            Messenger.Default.Send("ThreadView.xaml?type="+type+"&name=" + HttpUtility.UrlEncode(subject) + "&pid=" + id, "NavigationRequest");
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
