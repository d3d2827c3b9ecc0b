/*
 * Shows one image and resizes it between the size of LayoutRoot and the image's pixel size, which
 * the caller must set through PixelWidth and PixelHeight. A double tap jumps between those two
 * sizes. ImageZoomIn and ImageZoomOut step CurrentWidth and CurrentHeight by a factor of 1.2 and
 * clamp at the same bounds. showBigImage records which size the next double tap leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using System.Windows.Media.Animation;

namespace Melleto.CcfClient.View
{
    public partial class ImageViewControl : UserControl
    {
        private bool showBigImage;
        public double PixelWidth { get; set; }
        public double PixelHeight { get; set; }
        public double CurrentWidth { get; set; }
        public double CurrentHeight { get; set; }

        public ImageViewControl()
        {
            InitializeComponent(); 
            CurrentWidth = LayoutRoot.ActualWidth;
            CurrentHeight = LayoutRoot.ActualHeight;
        }

        private void imageShow_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {

            // True means the image is shown large, so the tap returns it to the layout size.
            // CurrentWidth and CurrentHeight are not changed here, so the next zoom step starts
            // from the last zoomed size.
            if (showBigImage)
            {
                imageShow.Width = LayoutRoot.ActualWidth;
                imageShow.Height = LayoutRoot.ActualHeight;
            }
            else
            {
                imageShow.Width = PixelWidth;
                imageShow.Height = PixelHeight;
            }
            showBigImage = !showBigImage;
        }

        public bool ImageZoomIn()
        {
            CurrentWidth *= 1.2;
            CurrentHeight *= 1.2;
            bool success = true;
            // Example: 400x300 with a pixel size of 1000x800 becomes 480x360 and returns true. If
            // either side would pass the pixel size, both sides are set to the pixel size and
            // false is returned.
            if (CurrentWidth > PixelWidth || CurrentHeight > PixelHeight)
            {
                success = false;
                CurrentWidth = PixelWidth;
                CurrentHeight = PixelHeight;
            }
            else
            {
                showBigImage = true;
            }
            imageShow.Width = CurrentWidth;
            imageShow.Height = CurrentHeight;
            return success;
        }
        public bool ImageZoomOut()
        {
            CurrentWidth /= 1.2;
            CurrentHeight /= 1.2;
            bool success = true;
            // Clamps both sides to the layout size when either one would fall below it; a failed
            // step leaves showBigImage unchanged.
            if (CurrentWidth < LayoutRoot.ActualWidth || CurrentHeight < LayoutRoot.ActualHeight)
            {
                success = false;
                CurrentWidth = LayoutRoot.ActualWidth;
                CurrentHeight = LayoutRoot.ActualHeight;
            }
            else
            {
                showBigImage = false;
            }
            imageShow.Width = CurrentWidth;
            imageShow.Height = CurrentHeight;
            return success;
        }
    }
}
