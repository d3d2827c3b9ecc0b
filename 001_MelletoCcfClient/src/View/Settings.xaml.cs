/*
 * Page code-behind that only loads its XAML. Any behaviour of the settings page comes from markup
 * and bindings, not from this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using GalaSoft.MvvmLight.Messaging;

using Melleto.CcfClient.Common;

using System.Xml.Serialization;
using System.ServiceModel;

using System.Runtime.Serialization.Json;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace Melleto.CcfClient.View
{
  public partial class Settings : PhoneApplicationPage
  {

    public Settings()
    {
      InitializeComponent();
    }
  }
}
