/*
 * Base view model that adds two app-wide actions: showing or hiding the application's progress bar
 * through a write-only property, and broadcasting the current login state.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace Melleto.CcfClient.ViewModel
{
    public class ViewBase : ViewModelBase
    {
        public bool IsProgressBarVisible
        {
            set
            {
                if (value)
                {
                    ((App)Application.Current).ShowProgressBar();
                }
                else
                {
                    ((App)Application.Current).HideProgressBar();
                }
            }
        }

        public ViewBase()
        {
            
        }

        /// <summary>
        /// Sent under the "IsLogin" token, which each live PageBase subscribes to.
        /// </summary>
        protected void IsLogin()
        {
            Messenger.Default.Send<bool>(Common.CcfInstance.Instance.IsLogin, "IsLogin");
        }
    }
}
