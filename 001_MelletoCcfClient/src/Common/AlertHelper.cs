/*
 * Shows a short toast with the given message, for 2000 ms unless another time is passed. If a
 * callback is given, it runs when the toast's Completed event fires.
 */
using Coding4Fun.Phone.Controls;
using System.Windows;
using System;
using System.Windows.Controls;

namespace Melleto.CcfClient.Common
{
    public static class AlertHelper
    {
        public static void Alert(string s, int time = 2000, Action action = null)
        {
            var toastPrompt = new ToastPrompt();
            toastPrompt.Message = s;
            toastPrompt.MillisecondsUntilHidden = time;
            toastPrompt.Opacity = 0.9;
            toastPrompt.FontSize = 36;  
            toastPrompt.TextWrapping = TextWrapping.Wrap;
            // With no action, the toast simply hides itself after the given time.
            if (action != null)
            {
                toastPrompt.Completed += (e, args) => action();
            }

            toastPrompt.Show();
        }
    }
}
