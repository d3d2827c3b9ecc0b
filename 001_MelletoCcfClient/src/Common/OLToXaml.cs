/*
 * Renders an ordered HTML list inside a paragraph as a stack panel indented 25 units on the left,
 * with one numbered text line per li child, wrapped in an InlineUIContainer so it can sit among
 * the paragraph's inlines.
 */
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

        public override void ApplyType(HtmlNode htmlNode, Block block,int forumType)
        {
            var container =  new InlineUIContainer();
            var panel = new StackPanel();
            container.Child = panel;
            panel.Margin = new System.Windows.Thickness(25, 0, 0, 0);
            var i = 0;
            foreach(var node in htmlNode.ChildNodes)
            {
                // Text nodes and other non-li children are skipped before the counter moves, so
                // whitespace between items leaves no gaps in numbering: the third li becomes "3.
                // " followed by its flattened InnerText.
                if (!node.Name.Equals("li")) continue;
                i++;
                var line = new TextBlock();
                line.Text = i + ".  " + node.InnerText;
                panel.Children.Add(line);
            }
            (block as Paragraph).Inlines.Add(container);
        }
    }
}
