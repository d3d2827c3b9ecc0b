/*
 * Renders one HTML tag, whose name is fixed at construction, by writing the node's inner text into
 * the given block and then ending it with a line break.
 */
using System.Windows;
using HtmlAgilityPack;

namespace Melleto.CcfClient.Common
{
    public class HToXaml:HtmlTypeBase
    {
        private string tag;
        public HToXaml(string tag)
        {
            this.tag = tag;
        }
        /// <summary>
        /// 处理的Html Tag名称
        /// </summary>
        public override string TagName
        {
            get { return tag; }
        }

        /// <summary>
        /// 将该Html节点转换成Block，并插入到当前文档中
        /// </summary>
        /// <param name="htmlNode"></param>
        /// <param name="block"></param>
        public override void ApplyType(HtmlNode htmlNode, System.Windows.Documents.Block block,int forumType)
        {
            // The text counts as quoted only when the direct parent is a p element whose class is
            // exactly "quote"; a class list such as "quote big" does not match.
            bool isQuote = htmlNode.ParentNode != null && htmlNode.ParentNode.Name == "p" && htmlNode.ParentNode.Attributes != null && htmlNode.ParentNode.Attributes["class"]!=null && htmlNode.ParentNode.Attributes["class"].Value == "quote";
            this.TextToRun(htmlNode.InnerText,block,isQuote, false, false);
            Br(block);
        }
    }
}
