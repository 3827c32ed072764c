/*
 * Shows the user list bound to the shared DataController.Users object and lets the user open a
 * user, the generic user or an add-user popup. The constructor hooks events declared outside this
 * class: a UserAdded response appends and selects the new user, and any success or error response
 * closes all open popups.
 */
using System;
using Rg.Plugins.Popup.Services;
using XF_BrileRix.Common;
using Xamarin.Forms;

namespace XF_BrileRix.Views
{
	public partial class UsersList : AdminContentPage
	{
		#region Constructor

		public UsersList()
		{
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			BindingContext = DataController.Users;
			UserAdded += UsersList_UserAdded;
			ResponseSuccess += UsersList_ResponseSuccess;
			ResponseError += UsersList_ResponseError;
		}

		private void UsersList_ResponseSuccess(object sender, EventArgs e)
		{
			Rutine.CloseAllPopups();
		}

		private void UsersList_ResponseError(object sender, EventArgs e)
		{
			Rutine.CloseAllPopups();
		}

		private void UsersList_UserAdded(object sender, ResponseEventArgs e)
		{
			// The id comes from the response and the name from the request that was sent, with
			// trailing '\0' padding trimmed; the cast assumes that request is a
			// C_SetUserName_Request.
			BrilerixUser newUser = new BrilerixUser
			{
				Id = (int)e.Id,
				Name = ((C_MsgsManager.C_SetUserName_Request)e.Request).data_user.TrimEnd('\0'),
				Enabled = true,
			};

			DataController.Users.UserList.Add(newUser);

			// The selection change is posted to the UI thread.
			Device.BeginInvokeOnMainThread(() => { LvUserList.SelectedItem = newUser; });
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Clearing the selection means no row stays highlighted when the page is shown again.
			Device.BeginInvokeOnMainThread(() => { LvUserList.SelectedItem = null; });
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		#endregion

		#region Methods

		void LvUserList_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			var user = (BrilerixUser)e.Item;
			Navigation.PushAsync(new UserDetail(user), false);
		}

		async void UserNotDefined_Tapped(object sender, EventArgs e)
		{
			var user = DataController.Users.GenericUser;
			await this.Navigation.PushAsync(new NoUserItemList(user), false);
		}

		async void BtnAddUser_Clicked(object sender, EventArgs e)
		{
			var popup = new UserAddPopup();
			await PopupNavigation.Instance.PushAsync(popup);
		}

		private void btnAddNewUserStack_OnTapped(object sender, EventArgs e)
		{
			// Shares the button's handler, so both controls open the same popup.
			BtnAddUser_Clicked(sender, e);
		}

		#endregion
	}
}
