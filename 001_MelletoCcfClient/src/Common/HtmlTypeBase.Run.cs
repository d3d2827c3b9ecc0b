using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melleto.CcfClient.Common
{
    public abstract partial class HtmlTypeBase
    {
        /// <summary>
        /// Adds the cleaned text as a Run to the block's Paragraph, bold or italic as asked; quoted text
        /// is set apart in the subtle colour.
        /// </summary>
        internal void TextToRun(string text, Block block, bool isQuote, bool isBold, bool isItalic = false)
        {
            Run run = new Run();
            run.Text = GetCleanContent(text);
            if (isBold)
            {
                run.FontWeight = FontWeights.Bold;
            }
            if (isItalic)
            {
                run.FontStyle = FontStyles.Italic;
            }
            if (isQuote)
            {
                run.Foreground = Application.Current.Resources["PhoneSubtleBrush"] as Brush;
            }
            (block as Paragraph).Inlines.Add(run);
        }
    }
}
