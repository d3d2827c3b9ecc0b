using System;

namespace Melleto.CcfClient.Common
{
    /// <summary>
    /// Html 编码与解码
    /// </summary>
    public static class HttpUtility
    {
        public static string HtmlDecode(string html)
        {
            return System.Net.HttpUtility.HtmlDecode(html);
        }

        /// <summary>
        /// Encodes text for a field of a posted form: markup characters become HTML entities, and the
        /// result is escaped so that '&amp;' and '=' do not split the form body.
        /// </summary>
        public static string HtmlEncode(string text)
        {
            return Uri.EscapeDataString(System.Net.HttpUtility.HtmlEncode(text));
        }
    }
}
