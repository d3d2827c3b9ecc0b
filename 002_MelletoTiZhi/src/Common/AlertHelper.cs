/*
 * Shows a 90% opaque toast with wrapped 32-point text that hides after hidetime milliseconds (2000
 * by default). When an action is given, it runs once the toast raises Completed.
 */
using Coding4Fun.Phone.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melleto.TiZhi.Common
{
    public static class AlertHelper
    {
        public static void Alert(string message, int hidetime = 2000, Action action = null)
        {
            ToastPrompt lToast = new ToastPrompt();

            lToast.Message = message;
            lToast.Opacity = 0.9;
            lToast.FontSize = 32;
            lToast.TextWrapping = TextWrapping.Wrap;
            lToast.MillisecondsUntilHidden = hidetime;
            if (action != null)
            {
                lToast.Completed += (s, e) => { action(); };
            }

            lToast.Show();
        }
    }
}
