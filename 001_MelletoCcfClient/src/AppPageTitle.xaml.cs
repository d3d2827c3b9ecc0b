/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melleto.CcfClient
{
    public partial class AppPageTitle : UserControl
    {
        public AppPageTitle()
        {
            InitializeComponent();
        }
    }
}
