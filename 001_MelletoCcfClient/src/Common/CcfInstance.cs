/*
 * Single shared client for the forum's two sections. Each request URL is the host, then a section
 * prefix (type 1 is live/, any other type is bbs/), then a relative path. All requests share one
 * cookie container and do not follow redirects, so callbacks receive either the Location header or
 * the page body, never both. Before a GET or POST, if the client is not logged in but credentials
 * are stored, a login is attempted first and the request is sent from its callback. Results and
 * error alerts are delivered on the UI thread, with the global progress bar shown before each
 * request and hidden after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Melleto.CcfClient.Common;
using HtmlAgilityPack;
using System.Windows.Threading;
using System.Windows.Resources;
using System.Linq;
using System.Windows;

namespace Melleto.CcfClient.Common
{
    /// <summary>
    /// 编程爱好者社区实例
    /// </summary>
    public class CcfInstance
    {
        /// <summary>
        /// Created once, on first use of the class. The private constructor reads the saved
        /// credentials at that moment.
        /// </summary>
        public static readonly CcfInstance Instance = new CcfInstance();
        /// <summary>
        /// cookie
        /// </summary>
        private CookieContainer _ccfCookie;
        /// <summary>
        /// 是否登录
        /// </summary>
        private bool _ccfIsLogin;
        /// <summary>
        /// 编程爱好者社区服务器
        /// </summary>
        private readonly string _ccfHost = "http://bbs.et8.net/";
        /// <summary>
        /// 编程爱好者社区 UserAgent
        /// </summary>
        private readonly string _ccfUserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";
        /// <summary>
        /// 编程爱好者社区登录用户名
        /// </summary>
        private string _ccfUsername;
        /// <summary>
        /// 编程爱好者社区登录密码
        /// </summary>
        private string _ccfPassword;
        private CcfInstance()
        {
            // Credentials come from app settings. Empty strings mean GetHttpHtml and PostHttpData
            // never attempt an automatic login.
            _ccfUsername = AppSettings.GetValueOrDefault<string>("CcfUsername", string.Empty);
            _ccfPassword = AppSettings.GetValueOrDefault<string>("CcfPassword", string.Empty);
            _ccfCookie = new CookieContainer();
            // Both section style cookies are preset for the whole domain before any request, so
            // every page is fetched with that style.
            _ccfCookie.Add(new Uri(_ccfHost), new Cookie("ccfstyleid", "5", "/", ".et8.net"));
            _ccfCookie.Add(new Uri(_ccfHost), new Cookie("ccflivestyleid", "5", "/", ".et8.net")); 
        }

        /// <summary>
        /// 检查编程爱好者社区登录状态信息
        /// </summary>
        private void CheckLoginInfo(Action action = null)
        {
            // The user name and password are URL-encoded into a form body. The same body is reused
            // for the second section's login.
            string postData = string.Concat("do=login",
                        "&vb_login_username=", HttpUtility.UrlEncode(_ccfUsername),
                        "&vb_login_password=", HttpUtility.UrlEncode(_ccfPassword),
                        "&cookieuser=1");
            // Calls PostHttpDataAction rather than PostHttpData, because PostHttpData would run
            // this login check again from inside itself. The bbs section is logged in first and
            // live only afterwards. IsLogin ends true only if both responses contain the redirect
            // notice text. A failed first login sets it false without trying live.
            this.PostHttpDataAction("bbs/login.php?do=login", postData,
                (bbsLocation, bbsHtml) =>
                {
                    if (bbsHtml.Contains("如果您的浏览器不支持自动跳转请点击这里"))
                    {
                        PostHttpDataAction("live/login.php?do=login", postData,
                            (liveLocation, liveHtml) =>
                            {
                                // Setting IsLogin also saves the credentials on success or wipes
                                // them on failure. After a failure, later requests no longer
                                // attempt automatic logins.
                                IsLogin = liveHtml.Contains("如果您的浏览器不支持自动跳转请点击这里");
                                if (action != null)
                                {
                                    // The callback runs in every outcome except a request error:
                                    // PostHttpDataAction then only shows an alert and never calls
                                    // back.
                                    action();
                                }
                            });
                    }
                    else
                    {
                        IsLogin = false;
                        if (action != null)
                        {
                            action();
                        } 
                    }
                }
            );
        }

        /// <summary>
        /// 检查编程爱好者社区登录状态信息
        /// </summary>
        public void CheckLoginInfo(string username, string password, Action action)
        {
            // Replaces the credentials in memory before checking. They reach app settings only if
            // the check succeeds.
            _ccfUsername = username;
            _ccfPassword = password;
            CheckLoginInfo(action);
        }

        /// <summary>
        /// 编程爱好者社区是否已登录
        /// </summary>
        public bool IsLogin
        {
            get
            {
                return this._ccfIsLogin;
            }
            set
            {
                // true persists the current user name and password. false removes them from
                // settings and empties both fields.
                if (value)
                {
                    AppSettings.AddOrUpdateValue("CcfUsername", _ccfUsername);
                    AppSettings.AddOrUpdateValue("CcfPassword", _ccfPassword);
                }
                else
                {
                    AppSettings.Remove("CcfUsername");
                    AppSettings.Remove("CcfPassword");
                    _ccfUsername = string.Empty;
                    _ccfPassword = string.Empty;
                }
                _ccfIsLogin = value;
            }
        }

        /// <summary>
        /// 使用 Http Get 方法获取页面 
        /// </summary>
        public void GetHttpHtml(int type, string url, Action<string, string> action)
        {
            // 先检查登录
            if (!_ccfIsLogin && !string.IsNullOrEmpty(_ccfUsername) && !string.IsNullOrEmpty(_ccfPassword))
            {
                // The prefix is applied here because the request is sent from the login callback.
                // For example, type 1 with search.php?do=process becomes
                // live/search.php?do=process.
                string urlType = type == 1 ? "live/" : "bbs/"; 
                CheckLoginInfo(() => GetHttpHtmlAction(urlType + url, action)); 
            }
            else
            {
                // Reached when already logged in or when there are no credentials to try. A
                // request made after a failed login check also runs, just without a logged-in
                // session.
                GetHttpHtmlAction(type == 1 ? "live/" + url : "bbs/" + url, action);
            }
        }

        private void GetHttpHtmlAction(string url, Action<string, string> action)
        {
            // 使用 Http Get 方法获取页面 
            ((App)App.Current).ShowProgressBar(); 
            // url already carries the section prefix, so the address is host + section + path.
            var request = (HttpWebRequest)HttpWebRequest.Create(_ccfHost + url);
            // Redirects are not followed, so the caller can read the Location header and see a
            // redirecting answer as a location instead of a page.
            request.AllowAutoRedirect = false;
            request.Method = "GET";
            request.UserAgent = _ccfUserAgent;
            request.CookieContainer = _ccfCookie;
            try
            {
                request.BeginGetResponse(a =>
                {
                    var html = string.Empty;
                    var location = string.Empty;
                    try
                    {
                        using (var response = (HttpWebResponse)request.EndGetResponse(a))
                        {
                            // When a Location header is present, the body is not read and html
                            // stays empty. Callers test location first.
                            location = response.Headers["Location"];
                            if (string.IsNullOrEmpty(location))
                            {
                                using (var reader = new StreamReader(response.GetResponseStream()))
                                {
                                    html = reader.ReadToEnd();
                                }
                            }

                            // The response arrives on a background thread, so action is dispatched
                            // to the UI thread, where callers update controls.
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                ((App)App.Current).HideProgressBar();
                                action(location, html);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while getting or reading the response shows an alert instead,
                        // and action is not called.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            ((App)App.Current).HideProgressBar();
                            AlertHelper.Alert("出现错误：" + ex.Message, 2000);
                        });
                    }
                }, null);
            }
            catch (Exception ex)
            {
                ((App)App.Current).HideProgressBar();
                // Catches errors thrown synchronously by BeginGetResponse. This runs on the
                // caller's thread, so no dispatcher is used.
                AlertHelper.Alert("出现错误：" + ex.Message, 2000);
            }
        }

        /// <summary>
        /// Fetches a file without the login check. If the content type contains "image", the
        /// callback gets the bytes and an empty string. Otherwise it gets the body text and a null
        /// array.
        /// </summary>
        public void GetHttpImage(int type, string url, Action<string, byte[]> action)
        {
            // 使用 Http Get 方法获取页面 
            ((App)App.Current).ShowProgressBar();
            var urlType = type == 1 ? "live/" : "bbs/";
            var request = (HttpWebRequest)HttpWebRequest.Create(_ccfHost + urlType + url);
            request.AllowAutoRedirect = false;
            // Buffering the whole response makes stream.Length known, and that length sizes the
            // byte array below.
            request.AllowReadStreamBuffering = true;
            request.Method = "GET";
            request.UserAgent = _ccfUserAgent;
            request.CookieContainer = _ccfCookie;
            try
            {
                request.BeginGetResponse(a =>
                {
                    try
                    {
                        using (var response = (HttpWebResponse)request.EndGetResponse(a))
                        {
                            var html = string.Empty;
                            byte[] image = null;
                            if (response.ContentType.Contains("image"))
                            {
                                using (var stream = response.GetResponseStream())
                                {
                                    // The array length equals the buffered stream length. An empty
                                    // image response gives an empty array, not null.
                                    image = new byte[stream.Length];
                                    stream.Read(image, 0, image.Length);
                                }
                            }
                            else
                            {
                                using (var reader = new StreamReader(response.GetResponseStream()))
                                {
                                    html = reader.ReadToEnd();
                                }
                            }

                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                ((App)App.Current).HideProgressBar();
                                action(html, image);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            ((App)App.Current).HideProgressBar();
                            AlertHelper.Alert("出现错误：" + ex.Message, 2000);
                        });
                    }
                }, null);
            }
            catch (Exception ex)
            {
                ((App)App.Current).HideProgressBar();
                AlertHelper.Alert("出现错误：" + ex.Message, 2000);
            }
        }

        /// <summary>
        /// 使用 Http Post 方法获取页面内容
        /// </summary>
        public void PostHttpData(int type, string url, string data, Action<string, string> action)
        {
            // 先检查登录
            if (!_ccfIsLogin && !string.IsNullOrEmpty(_ccfUsername) && !string.IsNullOrEmpty(_ccfPassword))
            {
                // Same pattern as GetHttpHtml: the section prefix is fixed before the login check,
                // and the POST is sent from its callback.
                string urlType = type == 1 ? "live/" : "bbs/";
                CheckLoginInfo(() => PostHttpDataAction(urlType + url, data, action));
            }
            else
            {
                // Posts at once when already logged in or when there are no credentials to try.
                PostHttpDataAction(type == 1 ? "live/" + url : "bbs/" + url, data, action);
            }
        }

        /// <summary>
        /// 使用 Http Post 方法获取页面内容
        /// </summary>
        private void PostHttpDataAction(string url, string data, Action<string, string> action)
        {
            ((App)App.Current).ShowProgressBar();
            // Same setup as the GET path, plus a Referer of the host root and a form-encoded body.
            var request = (HttpWebRequest)HttpWebRequest.Create(_ccfHost + url);
            request.AllowAutoRedirect = false;
            request.Method = "POST";
            request.UserAgent = _ccfUserAgent;
            request.CookieContainer = _ccfCookie;
            request.Headers["Referer"] = _ccfHost;
            request.ContentType = "application/x-www-form-urlencoded";
            try
            {
                // The body must be written and its stream closed before the response is requested,
                // so BeginGetResponse starts inside this callback.
                request.BeginGetRequestStream(r =>
                {
                    using (Stream stream = request.EndGetRequestStream(r))
                    {
                        using (StreamWriter swr = new StreamWriter(stream))
                        {
                            swr.Write(data);
                            swr.Flush();
                        }
                    }

                    try
                    {
                        request.BeginGetResponse(a =>
                        {
                            var html = string.Empty;
                            var location = string.Empty;
                            try
                            {
                                using (var response = (HttpWebResponse)request.EndGetResponse(a))
                                {
                                    // As with GET, a redirect yields only the location and an
                                    // empty html.
                                    location = response.Headers["Location"];
                                    if (string.IsNullOrEmpty(location))
                                    {
                                        using (var reader = new StreamReader(response.GetResponseStream()))
                                        {
                                            html = reader.ReadToEnd();
                                        }
                                    }

                                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                    {
                                        ((App)App.Current).HideProgressBar();
                                        action(location, html);
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures while reading the response happen on a background
                                // thread, so the alert is dispatched to the UI thread and action
                                // is not called.
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    ((App)App.Current).HideProgressBar();
                                    AlertHelper.Alert("出现错误：" + ex.Message, 2000);
                                });
                            }
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        // Errors from starting the response call also arise on a background
                        // thread, so they too are dispatched.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            ((App)App.Current).HideProgressBar();
                            AlertHelper.Alert("出现错误：" + ex.Message, 2000);
                        });
                    }
                }, null);
            }
            catch (Exception ex)
            {
                ((App)App.Current).HideProgressBar();
                // Catches errors thrown synchronously by BeginGetRequestStream on the caller's
                // thread.
                AlertHelper.Alert("出现错误：" + ex.Message, 2000);
            }
        }
    }
}
