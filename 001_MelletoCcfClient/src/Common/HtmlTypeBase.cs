/*
 * Abstract base for per-tag HTML-to-XAML converters: each subclass names the tag it handles and
 * appends its rendering to a Paragraph block, using the helpers shared here.
 */
using System.Windows.Documents;
using HtmlAgilityPack;

using Melleto.CcfClient.ViewModel;

namespace Melleto.CcfClient.Common
{
    public abstract partial class HtmlTypeBase : IHtmlType
    {
        /// <summary>
        /// 当被子类重写时，返回支持的HTML转换标签名。
        /// </summary>
        public abstract string TagName { get; }

        /// <summary>
        /// 当被子类重写时，实现具体类型的转换。
        /// </summary>
        public abstract void ApplyType(HtmlNode htmlNode, Block block, int forumType);

        #region 帮助方法

        /// <summary>
        /// Null or empty input gives an empty string; otherwise entities are decoded and leading
        /// whitespace is trimmed, e.g. "  a&amp;amp;b" becomes "a&amp;b".
        /// </summary>
        internal string GetCleanContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }
            else
            {
                return HttpUtility.HtmlDecode(content).TrimStart();
            }
        }

        internal void Br(Block block)
        {
            LineBreak lb = new LineBreak();
            (block as Paragraph).Inlines.Add(lb);
        }

        #endregion
    }
}
