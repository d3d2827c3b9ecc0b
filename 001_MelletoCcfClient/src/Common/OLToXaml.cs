using System;
using System.Windows.Controls;
using System.Windows.Documents;
using HtmlAgilityPack;

namespace Melleto.CcfClient.Common
{
    public class OLToXaml : HtmlTypeBase
    {
        public override string TagName
        {
            get { return "ol"; }
        }

        /// <summary>
        /// Each li child becomes a numbered line counted from 1; other child nodes are skipped and
        /// do not affect the count.
        /// </summary>
        public override void ApplyType(HtmlNode htmlNode, Block block,int forumType)
        {
            var xhtmlNode =  new InlineUIContainer();
            var xhtmlNodeChildren = new StackPanel();
            xhtmlNode.Child = xhtmlNodeChildren;
            // The 25-unit left margin indents the list within the paragraph.
            xhtmlNodeChildren.Margin = new System.Windows.Thickness(25, 0, 0, 0);
            var i = 0;
            foreach(var node in htmlNode.ChildNodes)
            {
                if (!node.Name.Equals("li")) continue;
                i++;
                var temp = new TextBlock();
                temp.Text = i + ".  " + node.InnerText;
                xhtmlNodeChildren.Children.Add(temp);
            }
            (block as Paragraph).Inlines.Add(xhtmlNode);
        }
    }
}
