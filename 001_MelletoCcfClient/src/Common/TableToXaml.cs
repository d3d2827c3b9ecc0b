/*
 * Renders an HTML table as a WPF Grid of plain-text cells inside the given paragraph, sized by the
 * direct tr rows and the first row's td cells.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Linq;
using System.Windows;
using HtmlAgilityPack;

namespace Melleto.CcfClient.Common
{
    public class TableToXaml : HtmlTypeBase
    {
        public override string TagName
        {
            get { return "table"; }
        }

        public override void ApplyType(HtmlAgilityPack.HtmlNode htmlNode, Block block, int forumType)
        {
            // Only direct children count, so rows under a tbody element are not seen.
            var trs = htmlNode.ChildNodes.Where(c => c.Name.ToLower() == "tr");

            if (trs.Count() == 0)
                return;

            // The first row fixes the column count; extra td cells in longer rows are ignored.
            var tdfirst = trs.First().ChildNodes.Where(c => c.Name.ToLower() == "td");

            if (tdfirst.Count() == 0)
                return;

            var grid = new Grid();

            for (int i = 0; i < trs.Count(); i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }

            for (int i = 0; i < tdfirst.Count(); i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int i = 0; i < trs.Count(); i++)
            {
                for (int j = 0; j < tdfirst.Count(); j++)
                {
                    // A shorter row makes ElementAt throw and the cell stays empty: rows of 3 and
                    // 2 cells give a 2x3 grid with row 1, column 2 blank.
                    try
                    {
                        var txtBlck = new TextBlock();
                        var cell = trs.ElementAt(i).ChildNodes.Where(c1 => c1.Name.ToLower() == "td").ElementAt(j);
                        txtBlck.Text = cell.InnerText;
                        txtBlck.SetValue(Grid.RowProperty, i);
                        txtBlck.SetValue(Grid.ColumnProperty, j);
                        grid.Children.Add(txtBlck);
                    }
                    catch
                    { 
                        
                    }
                }
            }

            // The block is expected to be a Paragraph.
            var uiContainer = new InlineUIContainer();
            uiContainer.Child = grid;

            (block as Paragraph).Inlines.Add(uiContainer);
        }        
    }
}
