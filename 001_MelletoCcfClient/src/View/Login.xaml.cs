/*
 * Login page whose code-behind only loads its XAML.
 */
using Microsoft.Phone.Controls;

namespace Melleto.CcfClient.View
{
    public partial class Login : PageBase
    {
        public Login()
        {
            InitializeComponent();
        }
    }
}
