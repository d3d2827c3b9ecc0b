using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Melleto.CcfClient.Model;
using Melleto.CcfClient.View;

namespace Melleto.CcfClient.Common
{
    /// <summary>
    /// 图片查看器：下载帖子中的图片附件，在弹出层中显示，返回键关闭。
    /// </summary>
    public class ImageViewer
    {
        private readonly Popup popup = new Popup();
        private PhoneApplicationPage page;

        /// <summary>
        /// Looks the attachment up in App.AttachList, which the thread page fills, and shows it fitted
        /// to the screen once it has been downloaded.
        /// </summary>
        public void View(int id)
        {
            AttachModel attach = App.AttachList.FirstOrDefault(a => a.Id == id);
            if (attach == null)
            {
                return;
            }
            CcfInstance.Instance.GetHttpImage(attach.ForumType, "attachment.php?attachmentid=" + attach.Id, (html, image) =>
            {
                if (image == null)
                {
                    AlertHelper.Alert("图片下载失败", 2000);
                    return;
                }
                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(new MemoryStream(image));

                ImageViewControl viewer = new ImageViewControl();
                viewer.imageShow.Source = bitmap;
                viewer.PixelWidth = bitmap.PixelWidth;
                viewer.PixelHeight = bitmap.PixelHeight;
                viewer.CurrentWidth = Application.Current.Host.Content.ActualWidth;
                viewer.CurrentHeight = Application.Current.Host.Content.ActualHeight;
                viewer.imageShow.Width = viewer.CurrentWidth;
                viewer.imageShow.Height = viewer.CurrentHeight;

                // 放大与缩小按钮
                Button zoomIn = new Button { Content = "放大" };
                zoomIn.Click += (s, e) => viewer.ImageZoomIn();
                Button zoomOut = new Button { Content = "缩小" };
                zoomOut.Click += (s, e) => viewer.ImageZoomOut();
                StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
                buttons.Children.Add(zoomIn);
                buttons.Children.Add(zoomOut);
                StackPanel panel = new StackPanel();
                panel.Children.Add(buttons);
                panel.Children.Add(viewer);

                popup.Child = panel;
                popup.IsOpen = true;
                page = ((App)App.Current).RootFrame.Content as PhoneApplicationPage;
                page.BackKeyPress += Page_BackKeyPress;
            });
        }

        private void Page_BackKeyPress(object sender, CancelEventArgs e)
        {
            popup.IsOpen = false;
            page.BackKeyPress -= Page_BackKeyPress;
            e.Cancel = true;
        }
    }
}
