using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Model;

namespace XF_BrileRix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserMultiSelectPopup : PopupPage
	{
		public event System.EventHandler UserSelected;

		private int TimerID { get; set; }
		public List<TempUser> UserListSelection { get; set; }

		public UserMultiSelectPopup(int timerID)
		{
			InitializeComponent();
			TimerID = timerID;

			// Lists only users with at least one fingerprint, NFC device or key code, each copied
			// into a TempUser that starts selected when its TimerId equals this popup's timer (for
			// example, 3 and 3 gives a pre-selected row).
			UserListSelection = DataController.Users.DefinedUsers
								.Where(u => u.FingerprintCount > 0 || u.NfcDeviceCount > 0 || u.KeyCodeCount > 0)
								.ToList()
								.ConvertAll(u => new TempUser
								{
									Id = u.Id,
									IsDisabled = u.IsDisabled,
									IsAdmin = u.IsAdmin,
									Name = u.Name,
									TimerId = u.TimerId,
									Selected = u.TimerId == TimerID,
									User = u
								});

			// The list itself is the binding context, so the XAML binds directly to these TempUser
			// entries.
			BindingContext = UserListSelection;
			IsAnimationEnabled = false;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		private void OnCloseButtonTapped(object sender, System.EventArgs e)
		{
			Rutine.CloseAllPopups();
		}

		/// <summary>
		/// Returning false keeps the popup open on outside taps, leaving the close button to
		/// dismiss it.
		/// </summary>
		protected override bool OnBackgroundClicked() { return false; }

		private void LvUserList_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			TempUser selected = (TempUser)e.Item;
			// Each tap flips only the TempUser copy's flag, not the wrapped User.
			selected.Selected = !selected.Selected;
		}
	}
}
