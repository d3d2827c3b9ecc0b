/*
 * Renders an unordered HTML list inside a paragraph as a stack panel indented 25 units on the
 * left, one text line per li child prefixed with "« ", wrapped in an InlineUIContainer so it joins
 * the paragraph's inlines.
 */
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

        public override void ApplyType(HtmlNode htmlNode, Block block,int forumType)
        {
            var container = new InlineUIContainer();
            var panel = new StackPanel();
            container.Child = panel;
            panel.Margin = new System.Windows.Thickness(25,0,0,0);
            foreach (var node in htmlNode.ChildNodes)
            {
                // Whitespace text nodes and other non-li children are skipped, and any markup
                // nested in an li is flattened through InnerText.
                if (!node.Name.Equals("li")) continue;
                var line = new TextBlock();
                line.Text = "« " + node.InnerText;
                panel.Children.Add(line);
            }
            (block as Paragraph).Inlines.Add(container);
        }
    }
}
