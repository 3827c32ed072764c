/*
 * Holds one user's fields and a selection flag as an item that derives from BaseViewModel.
 */
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XF_BrileRix.Views
{
    public class TempUser : BaseViewModel
    {
        public int Id { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsAdmin { get; set; }
        public string Name { get; set; }
        public int? TimerId { get; set; }
        private bool _selected;
        /// <summary>
        /// Only Selected goes through BaseViewModel's SetProperty; every other property here is a
        /// plain auto-property.
        /// </summary>
        public bool Selected { get { return _selected; } set { SetProperty(ref _selected, value); } }
        public BrilerixUser User { get; set; }
    }
}
