using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix;
using XF_BrileRix.Common;
using XF_BrileRix.Messages;
using XF_BrileRix.Services;

namespace miviTor.Droid.Services
{
    /// <summary>
    /// The background service the location service (AndroidLocationService) and the boot receiver start. It follows
    /// the phone's position, every GeoDynamicInterval the geofence asks for, into DataController.CurrentLocation and
    /// runs Common.Geofence on each reading. When a GeofenceStatus says the phone has come inside the fence of the home
    /// reader (the first saved reader whose door opens otherwise than by hand) and automatic opening is on, it opens
    /// that reader's door over Bluetooth as the door list does: scan, connect, the remote login with the open task.
    /// The geofence reports leaving only after three outside readings, so the door opens again only after that.
    /// Started with StartForegroundService, it shows its notification (StartForeground) at once, as Android requires.
    /// </summary>
    [Service]
    public class EvbevioBackgroundService : Service, INotification
    {
        const string NotificationChannelId = "geofence";
        const int NotificationId = 1;

        public static bool isRunning;

        public static bool BootAutoStart = true;

        Geofence GF;
        int _interval;
        bool _started;
        readonly GeoFenceOpenningStatus _openingStatus = new GeoFenceOpenningStatus();
        /// <summary>The service's own Bluetooth, when the app's BLE manager does not run (e.g. after a restart).</summary>
        BLE_service _bleService;
        BrilerixDoorDevice _openingDevice;
        /// <summary>The reader was already connected when the opening began (e.g. in admin mode): it stays connected.</summary>
        bool _wasConnected;

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            isRunning = true;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                StartForeground(NotificationId, ReturnNotif());
            if (!_started)
            {
                _started = true;
                // after a restart no activity has run: the phone's id the reader knows is resolved here
                XF_BrileRix.Droid.MainActivity.ResolveIMEI();
                MessagingCenter.Subscribe<GeoDynamicInterval>(this, MessageCenterMsgs.GeoDynamicInterval.ToString(), message => _interval = message.interval);
                MessagingCenter.Subscribe<GeofenceEvent>(this, MessageCenterMsgs.GeofenceStatus.ToString(), GeofenceStatusChanged);
                GF = new Geofence();
                GF.InitCircles();
                FollowLocation();
            }
            return StartCommandResult.Sticky;
        }

        /// <summary>The notification the service shows while it runs, on its own channel.</summary>
        public Notification ReturnNotif()
        {
            string appName = Resources.GetString(XF_BrileRix.Droid.Resource.String.app_name);
            ((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(
                new NotificationChannel(NotificationChannelId, appName, NotificationImportance.Low));
            return new Notification.Builder(this, NotificationChannelId)
                .SetContentTitle(appName)
                .SetSmallIcon(XF_BrileRix.Droid.Resource.Drawable.favicon5)
                .Build();
        }

        public override void OnDestroy()
        {
            isRunning = false;
            _started = false;
            MessagingCenter.Unsubscribe<GeoDynamicInterval>(this, MessageCenterMsgs.GeoDynamicInterval.ToString());
            MessagingCenter.Unsubscribe<GeofenceEvent>(this, MessageCenterMsgs.GeofenceStatus.ToString());
            StopOpening();
            _bleService?.Dispose();
            _bleService = null;
            base.OnDestroy();
        }

        async void FollowLocation()
        {
            while (_started)
            {
                try
                {
                    var location = await Geolocation.GetLocationAsync();
                    if (location != null)
                    {
                        DataController.CurrentLocation = location;
                        DataController.SystemSettings.PhoneLocationHasChanged();
                    }
                    GF.GeoAsync();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
                await Task.Delay(_interval);
            }
        }

        void GeofenceStatusChanged(GeofenceEvent status)
        {
            if (!string.IsNullOrEmpty(status.Error))
                return;

            bool entered = status.IsInsideGeofence && !_openingStatus.IsInsideGeofence;
            _openingStatus.IsInsideGeofence = status.IsInsideGeofence;
            _openingStatus.AutoOpeningByGeofencingRulesEnabled = DataController.ReaderConnection.AutoOpeningByGeofencingRulesEnabled;
            if (entered && _openingStatus.AutoOpeningByGeofencingRulesEnabled && _openingStatus.IsPhoneMoving)
                OpenDoor();
        }

        void OpenDoor()
        {
            var device = DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList.FirstOrDefault(d => d.DoorOpenMode != DoorOpenType.Manual);
            if (device == null || device.CommunicationType != ReaderCommunicationType.BLE)
                return;

            if (!DataController.ReaderConnection.BLEManagerIsRunning && _bleService == null)
            {
                DataController.StartSubscription();
                _bleService = new BLE_service(true);
            }

            StopOpening();
            _openingDevice = device;
            _wasConnected = DataController.ReaderConnection.ConnectedDoorDevice == device && DataController.ReaderConnection.BTConnectionState == BTState.BTConnected;
            device.Unlocking = true;

            // Connected once a scan has seen it in range.
            MessagingCenter.Subscribe<BTEvent, List<BrilerixDoorDevice>>(this, MessageCenterMsgs.BTDevicesList.ToString(), (sender, found) =>
            {
                MessagingCenter.Unsubscribe<BTEvent, List<BrilerixDoorDevice>>(this, MessageCenterMsgs.BTDevicesList.ToString());
                if (found == null || !found.Any(d => d.DeviceUuid == device.DeviceUuid))
                {
                    OpeningFinished(false);
                    return;
                }
                DataController.ReaderConnection.ConnectedDoorDevice = device;
                MessagingCenter.Send(device, MessageCenterMsgs.ConnectToBleDevice.ToString());
            });
            MessagingCenter.Subscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString(), result =>
            {
                if (result.State == BTState.BTConnected)
                    DataController.sendMessages_GetRLogin(BLE_RTASK.MAIN_KEYLOCK_OPEN);
                else if (result.State == BTState.BTUnreachable || result.State == BTState.BTDeviceNotFound || result.State == BTState.BTGeneralException)
                    OpeningFinished(false);
            });
            MessagingCenter.Subscribe<InitDataLoad>(this, MessageCenterMsgs.AdminModeDisabled.ToString(), message => OpeningFinished(false));
            MessagingCenter.Subscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString(), response =>
            {
                if (response.parsedResponse == null || response.msgType != MSG_TYPE.SET_RLOGIN_TASK) return;
                var ack = (C_MsgsManager.C_SetRLoginTask_Response)response.parsedResponse;
                OpeningFinished(string.IsNullOrWhiteSpace(ack.data_err) || Convert.ToInt32(ack.data_err, 16) == 0);
            });
            if (_wasConnected)
                DataController.sendMessages_GetRLogin(BLE_RTASK.MAIN_KEYLOCK_OPEN);
            else
                MessagingCenter.Send(new BTEvent(), MessageCenterMsgs.ScanBTDevices.ToString());
        }

        void StopOpening()
        {
            MessagingCenter.Unsubscribe<BTEvent, List<BrilerixDoorDevice>>(this, MessageCenterMsgs.BTDevicesList.ToString());
            MessagingCenter.Unsubscribe<BTEvent>(this, MessageCenterMsgs.BTEvent.ToString());
            MessagingCenter.Unsubscribe<InitDataLoad>(this, MessageCenterMsgs.AdminModeDisabled.ToString());
            MessagingCenter.Unsubscribe<EvbevioProtokolMsgResponse>(this, MessageCenterMsgs.ResponsePacketParsed.ToString());
        }

        void OpeningFinished(bool opened)
        {
            var device = _openingDevice;
            if (device == null)
                return;
            _openingDevice = null;
            StopOpening();
            if (!_wasConnected && DataController.ReaderConnection.ConnectedDoorDevice == device)
                MessagingCenter.Send(device, MessageCenterMsgs.DisconnectBleDevice.ToString());

            if (opened)
                device.SetUnlocked();
            else
                device.SetUnlockError();
        }
    }
}
