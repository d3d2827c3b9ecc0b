/*
 * Handles HTML text nodes. Their text goes to TextToRun, marked as a quote when the parent is a p
 * element with class quote, and with both trailing flags false.
 */
using HtmlAgilityPack;
using System.Windows.Documents;

namespace Melleto.CcfClient.Common
{
    public class DefaultToXaml : HtmlTypeBase
    {
        public override string TagName
        {
            get
            {
                return "#text";
            }
        }

        public override void ApplyType(HtmlAgilityPack.HtmlNode htmlNode, System.Windows.Documents.Block block, int forumType)
        {
            // Each check stops before a missing parent or attribute is read, so nodes without them
            // are treated as not quoted.
            var quote = (htmlNode.ParentNode != null && htmlNode.ParentNode.Name == "p"
                && htmlNode.ParentNode.Attributes != null
                && htmlNode.ParentNode.Attributes["class"] != null
                && htmlNode.ParentNode.Attributes["class"].Value == "quote");
            TextToRun(htmlNode.InnerText, block, quote, false, false);
        }
    }
}
