using System;

namespace Melleto.CcfClient.Common
{
    /// <summary>
    /// Html 解码与表单编码
    /// </summary>
    public static class HttpUtility
    {
        public static string HtmlDecode(string html)
        {
            return System.Net.HttpUtility.HtmlDecode(html);
        }

        /// <summary>
        /// Encodes text as it is typed for a field of a posted form or a value of a navigation query,
        /// so that '&amp;', '=', '+', '%' and '#' stay part of the value.
        /// </summary>
        public static string UrlEncode(string text)
        {
            return Uri.EscapeDataString(text);
        }
    }
}
