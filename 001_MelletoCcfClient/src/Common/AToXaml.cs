using System;
using System.Windows.Documents;
using HtmlAgilityPack;

namespace Melleto.CcfClient.Common
{
    /// <summary>
    /// A标签处理类
    /// </summary>
    public class AToXaml : HtmlTypeBase
    {
        public override string TagName
        {
            get { return "a"; }
        }

        /// <summary>
        /// The link becomes a Hyperlink to its absolute address; an address relative to the forum is
        /// taken from the post's board. Tapping it navigates the frame, and App's NavigationFailed
        /// handler opens the thread or the browser.
        /// </summary>
        public override void ApplyType(HtmlNode htmlNode, Block block, int forumType)
        {
            var board = new Uri("http://bbs.et8.net/" + (forumType == 1 ? "live/" : "bbs/"));
            var link = new Hyperlink();
            link.NavigateUri = new Uri(board, HttpUtility.HtmlDecode(htmlNode.GetAttributeValue("href", string.Empty)));
            link.Inlines.Add(new Run { Text = GetCleanContent(htmlNode.InnerText) });
            (block as Paragraph).Inlines.Add(link);
        }
    }
}
