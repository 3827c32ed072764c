/*
 * Shows the device's timer list and keeps it current while the page is visible. Each time the page
 * appears it restarts a one-minute loop that reloads free-entrance info and subscribes to parsed
 * protocol responses. When no timer has the door LED flag, it also builds a placeholder LED timer
 * and sends it to the device. The response handler turns the device's confirmation into a real
 * list entry: it takes the returned id, may push location data through SetGeoData, enables the
 * timer, inserts it at the top and shows a warning popup. Disappearing or disposal stops the loop
 * and unsubscribes, so subscribe and unsubscribe stay paired.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_BrileRix.Common;
using XF_BrileRix.Resources;

namespace XF_BrileRix.Views
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TimersList : AdminContentPage, IDisposable
{
    /// <summary>
    /// Set on disappearing or disposal. The one-minute loop checks it on its next tick and ends
    /// itself, so the loop can run up to a minute after the page is gone.
    /// </summary>
    private bool _stopTimer = false;

    /// <summary>
    /// Holds the most recently opened free-entrance popup so the admin events can be forwarded to
    /// it. It stays null until the free-entrance button is tapped.
    /// </summary>
    private FreeEntrancePopup _freeEntrancePopup = null;
    /// <summary>
    /// Non-null while the LED warning popup is showing, which stops a second confirmation from
    /// pushing another one. It is cleared when the popup disappears.
    /// </summary>
    private WarningAddLedTimerPopup _ledTimerWarning = null;


    /// <summary>
    /// Placeholder LED timer sent to the device from OnAppearing. It is non-null from the send
    /// until the device confirms it, which is how ProcessResponse tells an LED add from an ordinary
    /// add.
    /// </summary>
    private BrilerixTimer DummyLedTimer = null;

    /// <summary>
    /// Stops a second polling loop from starting when the page appears again before the first loop
    /// has ended.
    /// </summary>
    bool _timerIsRunning = false;

    public TimersList()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();
        
        BindingContext = DataController.DeviceTimers;

        DataController.LoadFreeEntranceInfo();

        AdminRequested += TimersList_AdminRequested;
        AdminConfirmed += TimersList_AdminConfirmed;
        AdminRefused += TimersList_AdminRefused;
    }

    private void TimersList_AdminRequested(object sender, EventArgs e)
    {
        _freeEntrancePopup?.AdminRequested();
    }

    private void TimersList_AdminConfirmed(object sender, EventArgs e)
    {
        _freeEntrancePopup?.AdminConfirmed();
    }

    private void TimersList_AdminRefused(object sender, EventArgs e)
    {
        _freeEntrancePopup?.AdminRefused();
    }

    private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
    {
        BrilerixTimer g_timer = (BrilerixTimer)e.Item;

        // Add mode is chosen from the whole list, not from the tapped item: if any timer is
        // flagged Dummy, the detail page opens in add mode whichever row was tapped.
        bool isDummyLedTimerTemplate = DataController.DeviceTimers.TimerList.Any(t => t.Dummy==true);

        Navigation.PushAsync(new TimerDetail(g_timer) { MC_AddMode = isDummyLedTimerTemplate }, false);

    }

    private void BtnAddTimer_Clicked(object sender, EventArgs e)
    {
        // Nothing happens once the limit is reached. OnAppearing also hides the add button in that
        // case.
        if (DataController.DeviceTimers.TimerCount < DataController.SystemSettings.maxTimersNo)
        {
            BrilerixTimer _timer = new BrilerixTimer();

            _timer.Enabled = true;
            _timer.Repeatable = true;
            // If an LED timer already exists, the new timer is an ordinary user-authenticated
            // timer; otherwise it becomes the door LED timer.
            if (IsLEDTimerAdded())
            {
                _timer.UserAuthenticaton = true;
                _timer.DoorLED = false;
            }
            else
            {
                _timer.UserAuthenticaton = false;
                _timer.DoorLED = true;
            }
            
            // The name follows the role chosen above: an ordinary timer gets a generated name, and
            // the LED timer gets the fixed name "LED".
            if (_timer.DoorLED==false)
            {
                _timer.Name = _timer.GetNewTimerName(); // adding Timer not LED timer
            }
            else
                _timer.Name = "LED";

            // Both times are set on today's date, so the end (07:00) is earlier than the start
            // (16:00).
            _timer.StartInterval = DateTime.Now.Date.AddHours(16);
            _timer.EndInterval = DateTime.Now.Date.AddHours(07);

            for (int i = 0; i < 7; i++)
            {
                _timer.WeekDaysList[i] = true;
            }
            // The timer is not added to the list here; it is handed to the detail page in add
            // mode.
            var _detail = new TimerDetail(_timer) { MC_AddMode = true };
            this.Navigation.PushAsync(_detail, false);
        }

    }

    private bool IsLEDTimerAdded()
    {
        return DataController.DeviceTimers.TimerList.Any(cTimer => cTimer.DoorLED==true);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        toolbar.AddButtonVisible = (DataController.DeviceTimers.TimerCount < DataController.SystemSettings.maxTimersNo);

        // This is cleared before the check below, so a loop still waiting for its next tick keeps
        // running instead of a new loop being started.
        _stopTimer = false;
        if (!_timerIsRunning)
        {
            _timerIsRunning = true;
            // Returning false from the callback stops the platform timer; returning true schedules
            // the next tick a minute later.
            Device.StartTimer(TimeSpan.FromMinutes(1), () =>
            {
                if (_stopTimer)
                {
                    _timerIsRunning = false;
                    return false;
                }
                DataController.LoadFreeEntranceInfo();
                return true;
            });
        }

        // The subscription is made on every appearance and removed in OnDisappearing under the
        // same message name. Responses with no parsed payload are dropped.
        MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString
            (),
            async (evbevioMsgReponse) =>
            {
                if (evbevioMsgReponse.parsedResponse != null)
                {
                    await ProcessResponse(evbevioMsgReponse);
                }
            }
        );

        //check if led timer is added. Add the dummy one otherwise
        var ledTimer = DataController.DeviceTimers.TimerList.Any(t => t.DoorLED == true);
        if (!ledTimer)
        {
            // Once a placeholder is pending, appearing again does not send a second add request.
            if (DummyLedTimer == null)
            {
                // Marks the timer list as syncing. The SET_TIMERX_NEW response clears the flag on
                // the main thread.
                DataController.DeviceTimers.DataSync = true;
                // The placeholder carries the id -2 until the confirmation supplies the device's
                // id.
                this.DummyLedTimer = new BrilerixTimer()
                {
                    TimerID = -2,
                    UserAuthenticaton = false,
                    Repeatable = true,
                    DoorLED = true,
                    Enabled = true
                };

                DummyLedTimer.StartInterval = DateTime.Now.Date.AddHours(16);
                DummyLedTimer.EndInterval = DateTime.Now.Date.AddHours(07);
                DummyLedTimer.Name = "LED";
                for (int i = 0; i < 7; i++)
                {
                    DummyLedTimer.WeekDaysList[i] = true;
                }




                DataController.callAddTimer(DummyLedTimer);
            }
        }

    }

    /// <summary>
    /// Handles parsed device responses while the page is subscribed. The payload is cast to the
    /// response type that matches msgType before data_cmd is read. Any exception is shown as a
    /// toast and reported to App Center Crashes.
    /// </summary>
    private async Task ProcessResponse(EvbevioProtokolMsgResponse evbevioMsgReponse)
    {
        try
        {
            string toastMsg = "";

            // the reader's sun times follow the position just sent: read them again, as TimerDetail does
            if (evbevioMsgReponse.msgType == Evbevio.MSG_TYPE.SET_GEO_DATA && (Evbevio.DATA_CMD)Convert.ToInt16(((C_MsgsManager.C_SetGeoData_Response)evbevioMsgReponse.parsedResponse).data_cmd) == Evbevio.DATA_CMD.CONFIRMED)
            {
                DataController.sendMessages_GetGeoData();
            }

            if (evbevioMsgReponse.msgType == Evbevio.MSG_TYPE.SET_TIMERX_NEW)
            {
                // The flag is cleared for every add response, whether or not the add was
                // confirmed.
                Device.BeginInvokeOnMainThread(() => { DataController.DeviceTimers.DataSync = false; });
                C_MsgsManager.C_SetTimerxNew_Response response = (C_MsgsManager.C_SetTimerxNew_Response)evbevioMsgReponse.parsedResponse;

                // data_cmd is converted to a 16-bit integer and cast to the command enum. Values
                // other than the three handled leave toastMsg empty, so no toast is shown.
                switch ((Evbevio.DATA_CMD)Convert.ToInt16(response.data_cmd))
                {
                    case Evbevio.DATA_CMD.UNKNOWN:
                        toastMsg = "Unknown error adding timer";
                        break;
                    case Evbevio.DATA_CMD.CONFIRMED:
                        toastMsg = "Timer successfully added";
                        // A pending placeholder means this confirmation is for the LED timer sent
                        // from OnAppearing. For an ordinary add nothing more is done.
                        if (DummyLedTimer != null)
                        {
                            toastMsg = "LED Timer successfully added";
                            DummyLedTimer.TimerID = response.timerxid;
                            // Automatic mode uses the position, so location data is sent once if
                            // it has not yet been marked as updated.
                            if (DataController.SystemSettings.AutoTimerAvailable)
                            {
                                DummyLedTimer.Automatic = true;
                                if (!DataController.SystemSettings.GeoDataUpdated)
                                {
                                    await SetGeoData(DummyLedTimer);
                                }

                            }


                            if (DummyLedTimer.Enabled)
                                DataController.callEnableTimer(DummyLedTimer);

                            // The timer is inserted only after confirmation, at index 0, so the
                            // LED timer heads the list and carries the device's id.
                            DataController.DeviceTimers.TimerList.Insert(0, DummyLedTimer);

                            if (_ledTimerWarning == null)
                            {
                                _ledTimerWarning = new WarningAddLedTimerPopup(DummyLedTimer.Automatic);
                                _ledTimerWarning.Disappearing += _ledTimerWarning_Disappearing;
                                Device.BeginInvokeOnMainThread(() => PopupNavigation.Instance.PushAsync(_ledTimerWarning, true));
                            }
                            // Cleared so that a later appearance can detect a missing LED timer
                            // and send a new placeholder.
                            DummyLedTimer = null;
                        }
                        // Returning here skips the toast at the end of the method.
                        return;
                    case Evbevio.DATA_CMD.REJECT:
                        toastMsg = string.Format(StringResources.ToastTimerUpdateReject, response.data_err);
                        break;

                }

            }

            if (!string.IsNullOrWhiteSpace(toastMsg)) Rutine.LongToast(toastMsg);
        }
        catch (Exception exception)
        {
            Rutine.LongToast(StringResources.ErrorTextLabel + exception.Message);
            Crashes.TrackError(exception);
        }


    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _stopTimer = true;
        MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, Evbevio.MessageCenterMsgs.ResponsePacketParsed.ToString());
    }

    private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
    {
    }

    private void btnFreeEntrance_OnTapped(object sender, EventArgs e)
    {
        // A new popup is created on every tap, and it replaces the reference used for forwarding
        // admin events.
        _freeEntrancePopup = new FreeEntrancePopup();
        PopupNavigation.Instance.PushAsync(_freeEntrancePopup, true);
    }

    private void _ledTimerWarning_Disappearing(object sender, EventArgs e)
    {
        _ledTimerWarning = null;
    }

    /// <summary>
    /// Sends the phone's position and time-zone offset to the device, but only for an LED timer,
    /// only when automatic timers are available, and only if no position has been sent yet. It
    /// returns true when a message was sent and sets GeoDataUpdated, so later calls return false at
    /// once. On any failure it shows a toast, reports the error and returns false.
    /// </summary>
    public static async Task<bool> SetGeoData(BrilerixTimer _timer)
    {
        if (_timer.DoorLED && DataController.SystemSettings.AutoTimerAvailable && !DataController.SystemSettings.GeoDataUpdated)
        {
            try
            {
                Location location = await Geolocation.GetLastKnownLocationAsync();
                TimeZone tzone = TimeZone.CurrentTimeZone;
                // The offset is taken at a January date of the current year rather than now, and
                // it is truncated to whole hours: an offset of +5:30 gives 5.
                int offset = (int)tzone.GetUtcOffset(new DateTime(DateTime.Now.Year, 1, 1, 1, 1, 1)).TotalHours;
                // The cached location is used when there is one; otherwise a fresh fix is
                // requested with medium accuracy and a 20-second timeout.
                if (location == null)
                {

                    try
                    {
                        GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(20));
                        var cts = new System.Threading.CancellationTokenSource();
                        location = await Geolocation.GetLocationAsync(request, cts.Token);
                        // When no fix is obtained, a fixed coordinate pair is used, so a position
                        // is still sent.
                        if (location == null) location = new Location(45.64111, 14.8683);

                        if (location != null)
                        {
                            // Altitude becomes 0 when the fix has none.
                            DataController.sendMessages_SetGeoData(location.Latitude, location.Longitude,
                                location.Altitude.GetValueOrDefault(), offset, true, _timer.Automatic);
                            DataController.SystemSettings.GeoDataUpdated = true;
                            return true;
                        }
                    }
                    catch (FeatureNotSupportedException fnsEx)
                    {
                        Rutine.LongToast($"Feature Not Supported Exception retrieving GEO data: {fnsEx.Message}");
                        Crashes.TrackError(fnsEx);
                    }
                    catch (FeatureNotEnabledException fneEx)
                    {
                        Rutine.LongToast($"Feature Not Enabled Exception retrieving GEO data: {fneEx.Message}");
                        Crashes.TrackError(fneEx);
                    }
                    catch (PermissionException pEx)
                    {
                        Rutine.LongToast($"Permission exception retrieving GEO data: {pEx.Message}");
                        Crashes.TrackError(pEx);
                    }
                    catch (Exception ex)
                    {
                        Rutine.LongToast($"Error retrieving GEO data: {ex.Message}");
                        Crashes.TrackError(ex);
                    }
                }
                else
                {
                    DataController.sendMessages_SetGeoData(location.Latitude, location.Longitude,
                        location.Altitude.GetValueOrDefault(), offset, true, _timer.Automatic);
                    DataController.SystemSettings.GeoDataUpdated = true;
                    return true;
                }


            }
            catch (Exception ex)
            {
                Rutine.LongToast($"Error retrieving/updating GEO data: {ex.Message}");
                Crashes.TrackError(ex);
            }

        }

        return false;
    }

    public override void Dispose()
    {
        // Ends the polling loop on its next tick before base disposal.
        _stopTimer = true;
        base.Dispose();
    }
}
}
