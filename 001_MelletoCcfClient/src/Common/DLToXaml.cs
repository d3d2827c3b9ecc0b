/*
 * Turns an HTML definition list into a vertical stack of italic text lines and embeds it inline in
 * the target paragraph. Every child node of the list becomes one TextBlock holding that child's
 * inner text, so nested markup is flattened to plain text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using HtmlAgilityPack;
using Microsoft.Phone.Controls;

using Melleto.CcfClient.Common;
using Melleto.CcfClient.ViewModel;
using System;

namespace Melleto.CcfClient.Common
{
    /// <summary>
    /// DL标签处理类
    /// </summary>
    public class DLToXaml : HtmlTypeBase
    {
        /// <summary>
        /// 获取DL标签名。
        /// </summary>
        public override string TagName
        {
            get { return "dl"; }
        }

        /// <summary>
        /// 应用类型到XAML。
        /// </summary>
        /// <param name="htmlNode">当前标签对应的Node</param>
        /// <param name="block">Block</param>
        /// <param name="forumType">论坛类型。</param>
        public override void ApplyType(HtmlNode htmlNode, System.Windows.Documents.Block block, int forumType)
        {
            // An InlineUIContainer lets the StackPanel sit among the paragraph's inlines; the
            // final cast needs block to be a Paragraph.
            InlineUIContainer container = new InlineUIContainer();
            StackPanel panel = new StackPanel();
            container.Child = panel;

            foreach (HtmlNode node in htmlNode.ChildNodes)
            {
                TextBlock line = new TextBlock();               
                line.Text = node.InnerText;
                line.FontStyle = System.Windows.FontStyles.Italic;
                // Terms (dt) get a 15-pixel left margin and definitions (dd) 25. Any other child,
                // such as whitespace text between tags, keeps zero margin but is still added.
                switch (node.Name.ToLower())
                {
                    case "dt":
                        line.Margin = new Thickness(15, 0, 0, 0);
                        break;
                    case "dd":                       
                        line.Margin = new Thickness(25, 0, 0, 0);
                        break;
                }
                panel.Children.Add(line);
            }

            (block as Paragraph).Inlines.Add(container);
        }

    }
}
