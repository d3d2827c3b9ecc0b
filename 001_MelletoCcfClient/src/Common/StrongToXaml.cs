/*
 * Turns an HTML element into a text run through the base TextToRun helper, with the tag name
 * supplied at construction so one class can be registered for several tag names.
 */
using System.Windows.Documents;
using HtmlAgilityPack;

namespace Melleto.CcfClient.Common
{
    public class StrongToXaml : HtmlTypeBase
    {
        private string tag;

        public StrongToXaml(string tag)
        {
            this.tag = tag;
        }

        public override string TagName
        {
            get { return tag; }
        }

        public override void ApplyType(HtmlNode htmlNode, Block block,int forumType)
        {
            // Quote only when the direct parent is a p whose class attribute is exactly "quote";
            // each null check covers a missing parent, attribute list or class attribute.
            var isQuote = htmlNode.ParentNode != null && htmlNode.ParentNode.Name == "p" && htmlNode.ParentNode.Attributes != null && htmlNode.ParentNode.Attributes["class"] != null && htmlNode.ParentNode.Attributes["class"].Value == "quote";
            TextToRun(htmlNode.InnerText,block,isQuote,true);
        }
    }
}
