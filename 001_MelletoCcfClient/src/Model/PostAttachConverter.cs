/*
 * Binding converter that turns a post's attachment list into a panel: images become tappable
 * placeholder thumbnails in a wrapping row, and files become text lines listed beneath it. Image
 * attachments are also appended to the app-wide App.AttachList, which ThreadViewModel clears
 * whenever it loads another page. Tapping a thumbnail passes the attachment id stored in its Tag
 * to a new ImageViewer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using ImageTools;
using Melleto.CcfClient.Common;

namespace Melleto.CcfClient.Model
{
    /// <summary>
    /// ThreadModel转换器
    /// </summary>
    public class PostAttachConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// 值转换
        /// </summary>
        /// <param name="value">输入值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">绑定参数</param>
        /// <param name="culture">语言数据</param>
        /// <returns>转换后的值</returns>
        public object Convert(
            object value,
            System.Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Anything but a List<AttachModel>, null included, is rejected with
            // NotSupportedException.
            if (!(value is List<AttachModel>))
            {
                throw new NotSupportedException();
            }

            List<AttachModel> attachList = value as List<AttachModel>;
            System.Windows.Controls.StackPanel result = new System.Windows.Controls.StackPanel();

            // An empty list yields an empty StackPanel with no child panels.
            if (attachList.Count > 0)
            {
                WrapPanel imagePanel = new WrapPanel();
                var filePanel = new System.Windows.Controls.StackPanel();

                int ip = 0;
                int fp = 0;
                foreach (AttachModel m in attachList)
                {
                    // Type matching is exact and case-sensitive; attachments typed other than
                    // "IMAGE" or "FILE" are skipped.
                    if (m.Type == "IMAGE")
                    {
                        App.AttachList.Add(m);
                        
                        // Each thumbnail shows the same local placeholder picture at 79x79, not
                        // the attachment itself; the id kept in Tag is what identifies it later.
                        var img = new System.Windows.Controls.Image
                        {
                            Width = 79,
                            Height = 79,
                            Tag = m.Id,
                            Margin = new System.Windows.Thickness(0, 12, 12, 0),
                            Source = new BitmapImage(new Uri("/Images/image.jpg", UriKind.Relative))
                        };
                        img.MouseLeftButtonDown += (o, args) =>
                        {
                            new ImageViewer().View(int.Parse(((System.Windows.Controls.Image)o).Tag.ToString()));
                        };
                        // ip and fp count the items inserted so far, so inserting at them keeps
                        // the list's order, the same as appending.
                        imagePanel.Children.Insert(ip, img);
                        ip++;                    
                    }
                    else if (m.Type == "FILE")
                    {
                        filePanel.Children.Insert(fp, new System.Windows.Controls.TextBlock
                        {
                            Margin = new System.Windows.Thickness(0, 12, 0, 0),
                            Text = "附件： " + m.Name
                        });
                        fp++;
                    }
                }
                // The image row always sits at index 0 and the file list at index 1, even when one
                // of them is empty.
                result.Children.Insert(0, imagePanel);
                result.Children.Insert(1, filePanel);
            }

            return result;
        }

        /// <summary>
        /// 反向转换
        /// </summary>
        /// <param name="value">输入值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">绑定参数</param>
        /// <param name="culture">语言数据</param>
        /// <returns>转换后的值</returns>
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
