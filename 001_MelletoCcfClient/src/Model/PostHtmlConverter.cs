using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using HtmlAgilityPack;
using Melleto.CcfClient.Common;

namespace Melleto.CcfClient.Model
{
    /// <summary>
    /// 帖子内容转换器
    /// </summary>
    public class PostHtmlConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// One handler per tag name; HtmlAgilityPack gives lowercase names.
        /// </summary>
        private static readonly List<IHtmlType> htmlTypes = new List<IHtmlType>
        {
            new AToXaml(), new BrToXaml(), new DLToXaml(), new DefaultToXaml(), new FontToXaml(),
            new HToXaml("h1"), new HToXaml("h2"), new HToXaml("h3"), new HToXaml("h4"), new HToXaml("h5"), new HToXaml("h6"),
            new IToXaml(), new OLToXaml(), new StrongToXaml("strong"), new StrongToXaml("b"), new TableToXaml(), new ULToXaml()
        };

        /// <summary>
        /// Takes a post's HtmlModel, or the bare node list of a quoted post (then the board is bbs/),
        /// and renders the nodes into one Paragraph of a read-only RichTextBox.
        /// </summary>
        public object Convert(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            HtmlModel html = value as HtmlModel;
            List<HtmlNode> nodes = html != null ? html.HtmlList : value as List<HtmlNode>;
            if (nodes == null)
            {
                throw new NotSupportedException();
            }

            Paragraph paragraph = new Paragraph();
            foreach (HtmlNode node in nodes)
            {
                ApplyNode(node, paragraph, html != null ? html.ForumType : 0);
            }
            RichTextBox result = new RichTextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap };
            result.Blocks.Add(paragraph);
            return result;
        }

        /// <summary>
        /// An element that no handler takes is rendered through its child nodes, so text inside a
        /// p class="quote" reaches the handlers with that p as its parent.
        /// </summary>
        private static void ApplyNode(HtmlNode node, Block block, int forumType)
        {
            IHtmlType htmlType = htmlTypes.FirstOrDefault(t => t.TagName == node.Name);
            if (htmlType != null)
            {
                htmlType.ApplyType(node, block, forumType);
                return;
            }
            foreach (HtmlNode child in node.ChildNodes)
            {
                ApplyNode(child, block, forumType);
            }
        }

        public object ConvertBack(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
