/*
 * Renders a font element as plain text by handing its inner text to the shared TextToRun helper;
 * none of the element's own attributes are read. The only decision made here is the quote flag,
 * which is true when the direct parent is a p element whose class is exactly "quote"; the other
 * two flags are always false.
 */
using HtmlAgilityPack;
using Melleto.CcfClient.ViewModel;

namespace Melleto.CcfClient.Common
{
    /// <summary>
    /// Font标签处理类
    /// </summary>
    public class FontToXaml : HtmlTypeBase
    {
        /// <summary>
        /// 获取Font标签名。
        /// </summary>
        public override string TagName
        {
            get { return "font"; }
        }

        /// <summary>
        /// 应用类型到XAML。
        /// </summary>
        /// <param name="htmlNode">当前标签对应的Node</param>
        /// <param name="block">Block</param>
        /// <param name="forumType">论坛类型。</param>
        public override void ApplyType(HtmlNode htmlNode, System.Windows.Documents.Block block, int forumType)
        {
            // 检查是否为引用
            bool isQuote = htmlNode.ParentNode != null && htmlNode.ParentNode.Name == "p"
                                && htmlNode.ParentNode.Attributes != null && htmlNode.ParentNode.Attributes["class"] != null
                                && htmlNode.ParentNode.Attributes["class"].Value == "quote";
            TextToRun(htmlNode.InnerText, block, isQuote, false, false);
        }
    }
}
