/*
 * Handles br nodes during HTML-to-document conversion by passing the target block to the base Br
 * helper, ignoring the node and forum type.
 */
using System.Windows.Documents;
using HtmlAgilityPack;

namespace Melleto.CcfClient.Common
{
    public class BrToXaml : HtmlTypeBase
    {
        public override string TagName
        {
            get { return "br"; }
        }

        public override void ApplyType(HtmlNode htmlNode, Block block,int forumType)
        {
            Br(block);
        }
    }
}
