/*
 * Lists the generic user's authentication items and rebuilds the whole list whenever any of its
 * fingerprint, NFC or key code collections changes. The constructor binds the list and hooks one
 * shared handler to every collection, and tapping a row opens that item's detail page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XF_BrileRix.Common;
using XF_BrileRix.Controls;
using XF_BrileRix.Resources;
using Rg.Plugins.Popup.Extensions;
using System.Collections.Specialized;

namespace XF_BrileRix.Views
{
    public partial class NoUserItemList : AdminContentPage
    {

        public NoUserItemList(BrilerixUser user )
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The XAML ListView binds its ItemsSource to the binding context itself, so this list
            // is what the rows show.
            BindingContext = DataController.Users.GenericUser.AllAuthItemsList();
            AttachListHandlers();
            
        }

        void List_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Bound UI must change on the main thread; the handler rebuilds the full list rather
            // than applying the change.
            Device.BeginInvokeOnMainThread(() =>
            {
                BindingContext = DataController.Users.GenericUser.AllAuthItemsList();
            });
        }

        private void GoToBack(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsync();
            });
            
        }

        void LvNonUserItem_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            AuthenticationItem item = (AuthenticationItem)e.Item;
            // The second argument turns off the push animation.
            Navigation.PushAsync(new NoUserItemDetail(item), false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AttachListHandlers();
            BindingContext = DataController.Users.GenericUser.AllAuthItemsList();
        }

		protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DetachListHandlers();
        }

        private void AttachListHandlers()
        {
            DetachListHandlers();
            DataController.Users.GenericUser.FingerList.CollectionChanged += List_CollectionChanged;
            // Each finger's own fingerprint list is also watched, for the fingers present when the
            // handlers are attached.
            DataController.Users.GenericUser.FingerList.ForEach(f => {
                f.FingerprintList.CollectionChanged += List_CollectionChanged;
            });
            DataController.Users.GenericUser.NfcDeviceList.CollectionChanged += List_CollectionChanged;
            DataController.Users.GenericUser.KeyCodeList.CollectionChanged += List_CollectionChanged;
        }

        private void DetachListHandlers()
        {
            DataController.Users.GenericUser.FingerList.CollectionChanged -= List_CollectionChanged;
            DataController.Users.GenericUser.FingerList.ForEach(f => {
                f.FingerprintList.CollectionChanged -= List_CollectionChanged;
            });
            DataController.Users.GenericUser.NfcDeviceList.CollectionChanged -= List_CollectionChanged;
            DataController.Users.GenericUser.KeyCodeList.CollectionChanged -= List_CollectionChanged;
        }
    }
}
