/*
 * Code-behind for a phone page that only loads its XAML layout.
 */
using Microsoft.Phone.Controls;

namespace Melleto.CcfClient.View
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
        }
    }
}
