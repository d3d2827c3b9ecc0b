/*
 * Contract for handlers that render one HTML tag into a flow-document block.
 */
using HtmlAgilityPack;
using System.Windows.Documents;

namespace Melleto.CcfClient.Common
{
    public interface IHtmlType
    {
        string TagName { get; }
        void ApplyType(HtmlNode htmlNode, Block block, int forumType);
    }    
}
