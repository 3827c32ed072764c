using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Rg.Plugins.Popup.Services;
using XF_BrileRix.Common;
using XF_BrileRix.Iface;
using XF_BrileRix.Model;
using XF_BrileRix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    public partial class UserDetail : AdminContentPage
    {
    }
}
