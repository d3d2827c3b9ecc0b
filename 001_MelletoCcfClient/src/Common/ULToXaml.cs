using System;
using System.Windows.Controls;
using System.Windows.Documents;
using HtmlAgilityPack;

namespace Melleto.CcfClient.Common
{
    public class ULToXaml : HtmlTypeBase
    {
        public override string TagName
        {
            get { return "ul"; }
        }

        /// <summary>
        /// Each li child is shown as a line starting with "« "; other child nodes are dropped.
        /// </summary>
        public override void ApplyType(HtmlNode htmlNode, Block block,int forumType)
        {
            var xhtmlNode = new InlineUIContainer();
            var xhtmlNodeChildren = new StackPanel();
            xhtmlNode.Child = xhtmlNodeChildren;
            // A 25-unit left margin indents these bullet lines the same as the numbered lists.
            xhtmlNodeChildren.Margin = new System.Windows.Thickness(25,0,0,0);
            foreach (var node in htmlNode.ChildNodes)
            {
                if (!node.Name.Equals("li")) continue;
                var temp = new TextBlock();
                temp.Text = "« " + node.InnerText;
                xhtmlNodeChildren.Children.Add(temp);
            }
            (block as Paragraph).Inlines.Add(xhtmlNode);
        }
    }
}
