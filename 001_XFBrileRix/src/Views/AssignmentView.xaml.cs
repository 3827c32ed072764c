using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    public class TempUser
    {
        public int Id { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsAdmin { get; set; }
        public string Name { get; set; }
        public int? TimerId { get; set; }
        public bool Selected { get; set; }
        public BrilerixUser User { get; set; }
    }
}
