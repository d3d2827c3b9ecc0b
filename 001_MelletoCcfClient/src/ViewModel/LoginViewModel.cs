/*
 * Login screen model: Username and Password are bound fields, and the LoginDo command checks both
 * before calling CcfInstance.CheckLoginInfo. In its callback, success is read from
 * CcfInstance.Instance.IsLogin; on success the user is alerted and sent back to MainPage with
 * refer=true, otherwise a failure alert is shown. The constructor calls the base IsLogin once, and
 * ViewModelLocator builds this instance when the locator is constructed.
 */
using GalaSoft.MvvmLight.Command;
using Melleto.CcfClient.Common;
using GalaSoft.MvvmLight.Messaging;
using Melleto.CcfClient.ViewModel;

namespace Melleto.CcfClient.ViewModel
{
    /// <summary>
    /// This class contains properties that the login View can data bind to.
    /// </summary>
    public class LoginViewModel : ViewBase
    {

        private string _username;


        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                RaisePropertyChanged("Username");
            }
        }


        private string _password;


        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RaisePropertyChanged("Password");
            }
        }





        /// <summary>
        /// Gets the LoginCommand.
        /// </summary>
        public RelayCommand LoginDo
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the LoginViewModel class.
        /// </summary>
        public LoginViewModel()
        {

            // Runs once per instance; the instance is reused until ViewModelLocator.ClearLogin
            // drops it.
            base.IsLogin();
            

            LoginDo = new RelayCommand(
                () =>
                {
                    // Username is checked before Password, so only the first missing field is
                    // reported.
                    if (string.IsNullOrEmpty(Username))
                    {
                        AlertHelper.Alert("请输入用户名");
                        return;
                    }
                    if (string.IsNullOrEmpty(Password))
                    {
                        AlertHelper.Alert("请输入密码");
                        return;
                    }
                    CcfInstance.Instance.CheckLoginInfo(Username, Password, () =>
                    {
                        // The callback gets no arguments, so the outcome is read from the shared
                        // CcfInstance state that CheckLoginInfo leaves behind.
                        if (CcfInstance.Instance.IsLogin)
                        {
                           
                            AlertHelper.Alert("登录成功，返回首页", 1500, () =>
                            {
                                // Runs from the alert's callback; refer=true is passed to
                                // MainPage.
                                Messenger.Default.Send("MainPage.xaml?refer=true", "NavigationRequest");
                            });                         
                        }
                        else
                        {
                            AlertHelper.Alert("用户名与密码错误");
                        }
                    });

                });

        }

      
    }
}
