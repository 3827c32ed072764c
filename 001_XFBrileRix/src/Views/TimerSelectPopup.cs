/*
 * The popup in which a user detail page picks the timer for all of the user's items: the reader's timers that work
 * with user authentication, at most one selected. The page reads the choice from TimerSelectionList when it closes.
 */
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
    public class TempTimer
    {
        public bool Selected { get; set; }
        public BrilerixTimer Timer { get; set; }
        public string Name => Timer?.Name;
        public string SelectedText => Selected ? "✓" : "";
    }

    public class TimerSelectPopup : PopupPage
    {
        private readonly ListView LvTimerList;
        private readonly Button btnClose;

        public List<TempTimer> TimerSelectionList { get; set; }

        public TimerSelectPopup(BrilerixUser user)
        {
            TimerSelectionList = DataController.DeviceTimers.TimerList
                .Where(t => t.UserAuthenticaton)
                .ToList()
                .ConvertAll(t => new TempTimer { Timer = t, Selected = t.TimerID == user.TimerId });

            LvTimerList = new ListView { ItemsSource = TimerSelectionList, ItemTemplate = new DataTemplate(typeof(TextCell)) };
            LvTimerList.ItemTemplate.SetBinding(TextCell.TextProperty, "Name");
            LvTimerList.ItemTemplate.SetBinding(TextCell.DetailProperty, "SelectedText");
            LvTimerList.ItemTapped += LvTimerList_ItemTapped;

            btnClose = new Button { Text = StringResources.DialogCloseButtonText };
            btnClose.Clicked += (s, e) => Rutine.CloseAllPopups();

            Content = new StackLayout
            {
                BackgroundColor = Color.FromHex("#303030"),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20),
                Padding = new Thickness(20),
                Children =
                {
                    new Label { Text = StringResources.AssignTimersToUserHelpText, TextColor = Color.White, FontSize = 18 },
                    LvTimerList,
                    btnClose
                }
            };
            IsAnimationEnabled = false;
        }

        protected override bool OnBackgroundClicked() { return false; }

        // One timer or none: a tap selects the row alone, a tap on the selected row clears it.
        private void LvTimerList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            TempTimer tapped = (TempTimer)e.Item;
            bool select = !tapped.Selected;
            TimerSelectionList.ForEach(t => t.Selected = false);
            tapped.Selected = select;
            Rutine.CloseAllPopups();
        }
    }
}
