/*
 * Hosts the cross-platform app on Android and bridges it to the phone's NFC hardware. OnCreate
 * starts crash reporting and the UI libraries, records device facts in DataController, then loads
 * the shared App. OnResume settles the device identifier in DataController.cIMEI and turns on NFC
 * foreground dispatch, which OnPause turns off again. Tags seen while dispatch is on arrive in
 * OnNewIntent, which builds a pairing message (GenerateCMSNfcTable) or an unlock message
 * (GenerateWifiTable) from the tag payload and that identifier, writes it back with
 * WriteCMSNfcTable, plays a tone and reports the result through MessagingCenter. Subscribed
 * messages start or stop the Wi-Fi manager service.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Media;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Graphics;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using GetDroidModel;
using XF_BrileRix.Common;
using Xamarin.Forms;
using XF_BrileRix.Messages;
using Plugin.Permissions;
using Evbevio;


namespace XF_BrileRix.Droid
{
    /// <summary>
    /// The listed ConfigurationChanges are handled without recreating the activity, so rotation or
    /// keyboard changes do not rerun OnCreate. The screen is also locked to portrait.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/favicon5", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class

    MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity

    {

        /// <summary>
        /// Re-entry guard for OnNewIntent: while it is true, further tag intents are dropped. The
        /// finally block in OnNewIntent resets it.
        /// </summary>
        bool nfcWriteProcessing = false;
        /// <summary>
        /// Starts five seconds in the past, is stamped after a successful pairing write, and is
        /// pushed back again whenever OnResume has to resolve the identifier.
        /// </summary>
        private DateTime lastNFCWriteOccur = DateTime.Now.AddSeconds(-5);

        private const int NFC_READER_FLAGS = 5;

        NfcAdapter nfc;
        private const string APPID = "<APPCENTER_APP_SECRET>"; // to be set only when publishing current released version, shipped to production
        private const string APPID_STAGING = "<APPCENTER_STAGING_APP_SECRET>"; // to be used during builds for staging/testers

        //intentional publicly available..
        public XF_BrileRix.Common.MqttAdapter mqttAdapter;

        /// <summary>
        /// Set to the current time each time the activity pauses.
        /// </summary>
        private DateTime appClosedAt = DateTime.Now;
        /// <summary>
        /// Payload of the last valid tag URI read in OnNewIntent. Both message generators return
        /// null while it is empty.
        /// </summary>
        private string nfcData = "";

        private MediaPlayer player;
        private IWindowManager windowManager;
        private Display display;
        private DisplayMetrics realMetrics, metrics;
        private Android.Content.Res.Resources resources;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The tab bar and toolbar layouts must be assigned before base.OnCreate, because the
            // Forms activity inflates them during that call.
            TabLayoutResource = Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);
            // AppCenter.Start runs before any other init, so Crashes.TrackError calls later in
            // OnCreate are reported.
            AppCenter.Start(APPID, typeof(Analytics), typeof(Crashes));
            Rg.Plugins.Popup.Popup.Init(this);
            // Essentials must be initialised before NavigationBarHeight is read below, because
            // that property resolves Platform.CurrentActivity.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState); //required          
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            Window.AddFlags(WindowManagerFlags.TranslucentNavigation);
            Window.SetBackgroundDrawableResource(Resource.Color.Parchment_Soft_Yellow_Background);
            // ... after Forms init
            this.SetStatusBarColor(Android.Graphics.Color.Transparent);
            // On API 29 and later, the shared DataController.SystemSettings.PacketSize is 256 below
            // its default of 1024, however often OnCreate runs in the process.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
            {
                DataController.SystemSettings.PacketSize = 1024 - 256;
            }

            // StartNFC must run before the UI loads so that SystemSettings.NfcAvailable is already
            // set when shared pages read it.
            StartNFC();
            SetUpEventHandlers();

            //for use in xf
            DataController.SystemSettings.UIActionBarHeight = this.NavigationBarHeight;
            DataController.SystemSettings.DeviceDownloadDir = GetExternalFilesDir("Download").AbsolutePath;

            //fetch device name
            try
            {
                // If the lookup throws or yields blank text, the model falls back to Build.Model
                // below, so DeviceHardwareModel is never left empty.
                DataController.DeviceHardwareModel = GetDroidModel.DeviceHardware.GetModel(); //otherwise a little diff. than visible model               
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            if (string.IsNullOrWhiteSpace(DataController.DeviceHardwareModel))
            {
                DataController.DeviceHardwareModel = Android.OS.Build.Model;
            }

            // The OR-ed flags hide the navigation bar. ImmersiveSticky lets a swipe show it
            // briefly, after which it hides itself again.
            Android.Views.View decorView = Window.DecorView;
            // Hide the navigation bar.
            var uiOptions = (int)decorView.SystemUiVisibility;
            uiOptions |= (int)SystemUiFlags.HideNavigation;
            uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
            uiOptions |= (int)SystemUiFlags.LayoutHideNavigation;
            decorView.SystemUiVisibility = (Android.Views.StatusBarVisibility)uiOptions;

            // LoadApplication comes after every Forms, Essentials, Maps and Popup init call, since
            // the App constructor may use any of them.
            App.GeolocationService = new XF_BrileRix.Droid.Services.GeolocationService();
            LoadApplication(new App());

            // The MQTT adapter is created only after the App is loaded and is kept in a public
            // field.
            mqttAdapter = new XF_BrileRix.Common.MqttAdapter();                       

            // FirstInstallTime is in milliseconds since the Unix epoch, so adding it to 1970-01-01
            // UTC gives the install instant as a UTC DateTime.
            long ms = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).FirstInstallTime;
            DateTime dt = new DateTime(1970,1,1, 0, 0, 0, DateTimeKind.Utc);          
            
            dt = dt.AddMilliseconds(ms);
        }

        private void SetUpEventHandlers()
        {
            // Shared code sends these messages, and the handlers below start or stop
            // DroidWIFIManagerService.
            MessagingCenter.Subscribe<StartWIFIManager>(this, MessageCenterMsgs.StartWIFIManager.ToString(), OnStartWIFIManager);
            MessagingCenter.Subscribe<StopWIFIManager>(this, MessageCenterMsgs.StopWIFIManager.ToString(), OnStopWIFIManager);            
        }

        /// <summary>
        /// Re-queries the default adapter on each call and stores the result in
        /// SystemSettings.NfcAvailable. The flag is false both when the phone has no NFC hardware
        /// and when NFC is switched off, and the method returns it.
        /// </summary>
        bool StartNFC()
        {
            nfc = NfcAdapter.GetDefaultAdapter(this);

            if (this.nfc != null && this.nfc.IsEnabled)
            {
                DataController.SystemSettings.NfcAvailable = true;
            }
            else
            {
                DataController.SystemSettings.NfcAvailable = false;
            }

            return DataController.SystemSettings.NfcAvailable;
        }

        //API >28 was restricting APIs that access to  IMEI.  Using a "Private" API to obtain...
        //https://stackoverflow.com/questions/46302067/cannot-get-android-device-imei-code-in-xamarin-forms
        //https://stackoverflow.com/questions/49992047/how-to-detect-when-we-have-phone-permissions-in-android-o
        private static string GetIMEI()
        {
            var device_Imei = string.Empty;

            // Build.Serial is tried first. When it is blank or one of the two rejected values, the
            // Android ID is used instead.
            device_Imei = Android.OS.Build.Serial;

            //Build.Serial for Samsung  returns "unknown" for Serial//
            if (string.IsNullOrWhiteSpace(device_Imei) || device_Imei == "0123456789ABCDEF" || device_Imei == "unknown")
            {
                try
                {
                    // Each non-digit character of the Android ID becomes its decimal char code,
                    // and digits are kept as they are. For "9a3f12bcd", 'a' becomes "97", 'f'
                    // becomes "102" and so on, giving "9973102129899100". The loop stops as soon
                    // as the text passes 14 characters.
                    device_Imei = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId).Trim();

                    string strippedSecureId = "";
                    var secureId = device_Imei;

                    for (var i = 0; i < secureId.Length; i++)
                    {
                        if (char.IsDigit(secureId[i]))
                        {
                            strippedSecureId += secureId[i];
                        }
                        else
                        {
                            strippedSecureId += ((int)secureId[i]).ToString();
                        }

                        if (strippedSecureId.Length > 14) break;
                    }

                    // Only a result longer than 14 characters is cut to 14 and suffixed "L", as in
                    // "99731021298991L". A shorter result leaves the raw trimmed Android ID in
                    // device_Imei.
                    if (strippedSecureId.Length > 14)
                    {
                        device_Imei = strippedSecureId.Substring(0, 14) + "L";
                    }
                }
                catch (Exception e)
                {
                    // On any failure the identifier becomes empty rather than partial. OnResume
                    // then returns early on an empty value without enabling NFC dispatch.
                    device_Imei = "";
                    Crashes.TrackError(e);
                }
            }

            // Every path, including the plain Build.Serial one, passes through
            // Rutine.ReplaceLeadingZeros with "L" before it is returned.
            return Rutine.ReplaceLeadingZeros(device_Imei, "L");
        }

        /// <summary>
        /// Resolves the device identifier once, while cIMEI is empty or still the sentinel, using
        /// GetIMEI on API 29+ and TelephonyManager below that. It then normalises the identifier.
        /// OnResume calls it, and the background service after a restart, when no activity has run.
        /// True when the identifier was missing and has been resolved now.
        /// </summary>
        [Obsolete]
        internal static bool ResolveIMEI()
        {
            bool missing = DataController.cIMEI.Length == 0 | DataController.cIMEI == "0123456789ABCDEF";
            if (missing)
            {
                TelephonyManager mTelephonyMgr = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);

                try
                {
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
                    {
                        DataController.cIMEI = GetIMEI();
                    }
                    else
                    {
                        // Below API 29 the Imei property is tried first, and DeviceId is used only
                        // if it returns null.
                        string deviceId = mTelephonyMgr.Imei;
                        if (deviceId == null)
                        {
                            deviceId = mTelephonyMgr.DeviceId;
                        }
                        DataController.cIMEI = deviceId ?? "";
                    }
                }
                catch (Exception ex1)
                {
                    try
                    {

                        // If the first attempt throws, DeviceId is tried once more. Only if that
                        // also throws is the sentinel stored, so the next OnResume will try again.
                        DataController.cIMEI = mTelephonyMgr.DeviceId;
                    }
                    catch (Exception ex2)
                    {
                        DataController.cIMEI = "0123456789ABCDEF";
                        Crashes.TrackError(ex2);
                    }
                    Crashes.TrackError(ex1);
                }
            }

            // A 15-character identifier always ends in "L". For example, "355123456789012" becomes
            // "35512345678901L", which matches the 14 characters plus "L" shape that GetIMEI
            // produces.
            if (DataController.cIMEI.Length == 15 && DataController.cIMEI.Substring(14, 1) != "L")
            {
                DataController.cIMEI = DataController.cIMEI.Substring(0, 14) + "L";
            }
            return missing;
        }

        /// <summary>
        /// Resolves the device identifier (ResolveIMEI) and enables foreground dispatch, so tags
        /// reach OnNewIntent only while the activity is in front.
        /// </summary>
        [Obsolete]
        protected override void OnResume()
        {
            base.OnResume();

            if (ResolveIMEI())
            {
                lastNFCWriteOccur = DateTime.Now.AddSeconds(-5);
            }

            if (DataController.cIMEI.Length <= 0)
            {
                return;
            }

            // NFC availability is checked again on every resume because the user may have switched
            // NFC on or off while the activity was in the background.
            if (!StartNFC())
            {
                return;
            }

            if (nfc == null)
            {
                return;
            }

            if (DataController.SystemSettings.NfcAvailable && nfc.IsEnabled)
            {
                // SingleTop makes the system deliver tag intents to this running instance through
                // OnNewIntent instead of starting a new activity.
                var nfcIntent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);

                //To listen to try to read a tag
                PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, nfcIntent, PendingIntentFlags.OneShot | PendingIntentFlags.Mutable);

                //To write or read app specific protocol                
                nfc.EnableForegroundDispatch(this, pendingIntent, null, null);
            }

        }


        protected override void OnPause()
        {
            base.OnPause();

            appClosedAt = DateTime.Now;
            // Foreground dispatch may only be active while the activity is resumed, so it is
            // disabled on every pause. The null check covers phones where no adapter was found.
            nfc?.DisableForegroundDispatch(this);

        }

        /// <summary>
        /// Reads the first record of the first NDEF message on the tag. If that record is a valid
        /// jalvoVanUri, its payload becomes nfcData, and the PairNewDevice flag chooses between
        /// writing a pairing message and writing an unlock message back to the same tag. Each
        /// outcome is sent as an NfcStateChanged message.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            if (nfcWriteProcessing)
            {
                return;
            }

            nfcWriteProcessing = true;

            base.OnNewIntent(intent);

            if (string.IsNullOrEmpty(DataController.cIMEI))
            {
                nfcWriteProcessing = false;
                return;
            }

            try
            {
                // Check if the Intent has the action set to our discovered type.  If yes, the launch activity misses onResume process...
                if (intent.Action != NfcAdapter.ActionTechDiscovered && intent.Action != NfcAdapter.ActionTagDiscovered)
                {
                    // A return inside the try still runs the finally block, so the re-entry flag
                    // is cleared.
                    return;
                }

                // Get the detected tag, and write to it
                var tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
                if (tag != null)
                {
                    //app specific control part
                    var rawMsgs = intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages);
                    if (rawMsgs != null)
                    {

                        // Only element 0 of the messages and of its records is examined, and any
                        // other records are ignored.
                        var msg = (NdefMessage)rawMsgs[0];

                        NdefRecord record = msg.GetRecords()[0];

                        if (record != null && record.Tnf == NdefRecord.TnfWellKnown)
                        {
                            jalvoVanUri receivedUri = new Common.jalvoVanUri();

                            receivedUri.rawUriMsg = record.GetPayload();

                            string nfcMsg = Rutine.Byte2HexStr(receivedUri.rawUriMsg, 0, receivedUri.rawUriMsg.Length);
                            // The raw payload is logged in hex with session id -99 and the Local
                            // message type, which marks it as on-device traffic in TcpLogEvents.
                            DataController.TcpLogEvents.Add(new TcpLogEvent() { Created = DateTime.Now, Description = nfcMsg, Direction = MessageType.Progress, SessionId = -99, MsgType = MSG_TYPE.Local });
                            DataController.TcpLogEvents.Add(new TcpLogEvent() { Created = DateTime.Now, Description = Rutine.Byte2HexStr(receivedUri.rawUriMsg, 0, receivedUri.rawUriMsg.Length), Direction = MessageType.Progress, SessionId = -99, MsgType = MSG_TYPE.Local });

                            if (receivedUri.IsValidiSmartUri)
                            {
                                // nfcData must be set before either generator runs, because both
                                // build their message from it.
                                nfcData = receivedUri.payload;

                                DataController.NfcPairNewDevice = receivedUri.PairNewDevice;


                                if (DataController.NfcPairNewDevice)
                                {
                                    // The shared pairing flag is cleared right away, so the next
                                    // tag is treated as an unlock unless its URI asks for pairing
                                    // again.
                                    DataController.NfcPairNewDevice = false;
                                    WriteResponse msg1 = WriteCMSNfcTable(GenerateCMSNfcTable(), tag);

                                    // A status of 1 means success and 0 means failure. The message
                                    // text is empty on success.
                                    var result = msg1.GetStatus();                                                                                        

                                    var resultMsg = (result == 1 ? "Success:" : "Failure: ") + msg1.GetMessage();

                                    if (result == 1)  // Success
                                    {
                                        ToggleNFCXferEndTone();
                                        lastNFCWriteOccur = DateTime.Now;
                                        Xamarin.Forms.DependencyService.Get<IToastMessage>().LongAlert(this.Resources.GetString(Resource.String.nfc_pairwritesuccess));
                                        MessagingCenter.Send(new NfcStateChanged() { NfcResultState = NfcResult.PairWriteSuccess }, MessageCenterMsgs.NfcStateChanged.ToString());
                                    }
                                    else
                                    {
                                        MessagingCenter.Send(new NfcStateChanged() { NfcResultState = NfcResult.PairWriteError }, MessageCenterMsgs.NfcStateChanged.ToString());
                                    }
                                }
                                else
                                {
                                    // If the generator returns null (empty nfcData or cIMEI),
                                    // WriteCMSNfcTable turns that into a failure response, which
                                    // is reported as UnlockWriteError.
                                    NdefMessage unLockMessage = GenerateWifiTable();
                                    WriteResponse msg1 = WriteCMSNfcTable(unLockMessage, tag);

                                    if (msg1.GetStatus() == 1)  // Success
                                    {
                                        ToggleNFCXferEndTone();
                                        Xamarin.Forms.DependencyService.Get<IToastMessage>().LongAlert(this.Resources.GetString(Resource.String.nfc_unlocksuccess));
                                        MessagingCenter.Send(new NfcStateChanged() { NfcResultState = NfcResult.UnlockWriteSuccess }, MessageCenterMsgs.NfcStateChanged.ToString());
                                    }
                                    else
                                    {
                                        MessagingCenter.Send(new NfcStateChanged() { NfcResultState = NfcResult.UnlockWriteError }, MessageCenterMsgs.NfcStateChanged.ToString());
                                    }
                                }
                            }
                            else
                            {
                                // A URI that fails validation is reported as a pairing error, even
                                // when no write was tried.
                                MessagingCenter.Send(new NfcStateChanged() { NfcResultState = NfcResult.PairWriteError }, MessageCenterMsgs.NfcStateChanged.ToString());
                            }
                        }

                    }
                }

                return;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            finally
            {
                nfcWriteProcessing = false;
            }
        }

        /// <summary>
        /// Creates a new MediaPlayer for the sound_basic resource on each call, replacing the
        /// field, then starts playback and always returns true.
        /// </summary>
        private bool ToggleNFCXferEndTone()
        {
            player = MediaPlayer.Create(this, Resource.Raw.sound_basic);
            player.Start();

            return true;
        }

        /// <summary>
        /// Writes one NDEF message to the tag and returns a WriteResponse: status 1 with empty text
        /// on success, or status 0 with a reason when the message is null, the tag is not Ndef, it
        /// is read-only, it is too small, or I/O fails.
        /// </summary>
        private WriteResponse WriteCMSNfcTable(NdefMessage message, Tag tag)
        {
            WriteResponse rv;

            //Get an instance of Ndef for the tag.
            var message1 = new StringBuilder();

            if (message == null)
            {
                message1.Append("Message cannot be null");
                return new WriteResponse(0, message1.ToString());            //Failure: Message cannot be null
            }

            try
            {
                // The serialised size is measured before connecting, so the capacity check
                // compares bytes to bytes. For example, a 40-byte message on a tag with a MaxSize
                // of 32 fails with a message giving both numbers.
                int size = message.ToByteArray().Length;
                Ndef ndef = Ndef.Get(tag);
                if (ndef != null)
                {
                    try
                    {
                        // Connect must come before IsWritable, MaxSize and the write, because
                        // those calls talk to the tag.
                        ndef.Connect(); //connect needs to be called!!

                        if (!ndef.IsWritable)
                        {
                            return new WriteResponse(0, "Failure: NFC Tag is read-only");  //Failure: NFC Tag is read-only
                        }

                        if (ndef.MaxSize < size)
                        {
                            message1.Append("Failure: NFC Tag's storage capacity is ").Append(ndef.MaxSize)
                                    .Append(" bytes, message needs ").Append(size).Append(" bytes.");
                            return new WriteResponse(0, message1.ToString());
                        }

                        ndef.WriteNdefMessage(message);
                        return new WriteResponse(1, "");             //Success: Wrote message           

                    }
                    catch (Java.IO.IOException e)
                    {
                        var message2 = "Failure: IOException";

                        if (e.Message != null)
                        {
                            message2 += e.Message;
                        }

                        Crashes.TrackError(e);
                        return new WriteResponse(0, ("Failure: Cannot write message. " + message2));                        
                    }
                    finally
                    {
                        // The connection is closed in finally, so it is released even after the
                        // early read-only and capacity returns.
                        ndef.Close();
                    }
                }
                else
                {
                    rv = new WriteResponse(0, "Failure: NFC Tag is not Ndef");  //Failure: NFC Tag is not Ndef
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                rv = new WriteResponse(0, "Failure: Cannot write message. " + ex.Message);
            }

            // rv is assigned only on the non-Ndef path and in the outer catch, because every other
            // path has already returned.
            return rv;
        }

        /// <summary>
        /// Builds the unlock message: "p1=" followed by Rutine.EncryptSHA1_S1 of nfcData and cIMEI,
        /// as an ASCII payload in a single well-known URI record. Returns null if either input is
        /// empty or if building throws.
        /// </summary>
        private NdefMessage GenerateWifiTable()
        {
            try
            {
                if (nfcData.Length == 0)
                {
                    return null;
                }

                if (DataController.cIMEI.Length == 0)
                {
                    return null;
                }

                string bodyMessage = "p1=" + Rutine.EncryptSHA1_S1(nfcData, DataController.cIMEI);

                DataController.TcpLogEvents.Add(new TcpLogEvent() { Created = DateTime.Now, Description = bodyMessage, Direction = MessageType.Progress, SessionId = -99, MsgType = MSG_TYPE.Local });

                byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(bodyMessage);

                // The payload is one byte longer than the text because byte 0 holds
                // Rutine.URN_NFC, the URI record prefix code. For the body "p1=AB", the payload is
                // 6 bytes: the prefix code followed by 'p', '1', '=', 'A', 'B'.
                byte[] payload = new byte[textBytes.Length + 1];
                payload[0] = Rutine.URN_NFC;
                Array.Copy(textBytes, 0, payload, 1, textBytes.Length);

                // The empty third argument gives the record no id. The record type is
                // Rutine.RTD_URI under the well-known TNF, which is the same TNF that OnNewIntent
                // accepts on reading.
                NdefRecord record = new NdefRecord(NdefRecord.TnfWellKnown, Rutine.RTD_URI, new byte[0], payload);                

                DataController.TcpLogEvents.Add(new TcpLogEvent() { Created = DateTime.Now, Description = Rutine.Byte2HexStr(payload, 0, payload.Length), Direction = MessageType.Progress, SessionId = -99, MsgType = MSG_TYPE.Local });
                return new NdefMessage(new NdefRecord[] { record });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return null;
        }

        /// <summary>
        /// Builds the pairing message the same way as GenerateWifiTable, but with the prefix "c1="
        /// and Rutine.EncryptRC6_S1. Note that its arguments come in the opposite order: cIMEI
        /// first, then nfcData.
        /// </summary>
        private NdefMessage GenerateCMSNfcTable()
        {
            try
            {
                if (nfcData.Length == 0)
                {
                    return null;
                }

                if (DataController.cIMEI.Length == 0)
                {
                    return null;
                }

                string bodyMessage = "c1=" + Rutine.EncryptRC6_S1(DataController.cIMEI, nfcData);

                DataController.TcpLogEvents.Add(new TcpLogEvent() { Created = DateTime.Now, Description = bodyMessage, Direction = MessageType.Progress, SessionId = -99, MsgType = MSG_TYPE.Local });

                byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(bodyMessage);

                byte[] payload = new byte[textBytes.Length + 1];
                payload[0] = Rutine.URN_NFC;
                Array.Copy(textBytes, 0, payload, 1, textBytes.Length);

                NdefRecord record = new NdefRecord(NdefRecord.TnfWellKnown, Rutine.RTD_URI, new byte[0], payload);

                DataController.TcpLogEvents.Add(new TcpLogEvent() { Created = DateTime.Now, Description = Rutine.Byte2HexStr(payload, 0, payload.Length), Direction = MessageType.Progress, SessionId = -99, MsgType = MSG_TYPE.Local });
                return new NdefMessage(new NdefRecord[] { record });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return null;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials receives the result first, so any permission request it is
            // awaiting can complete, and then the base activity handles it.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Shows a dialog with a single Close button that sets okClicked, but the method returns
        /// right after Show without waiting for the button.
        /// </summary>
        private bool DisplayModal(string message)
        {
            bool okClicked = false;

            using (AlertDialog.Builder alert = new AlertDialog.Builder(this))
            {
                using (var dialog = alert.Create())
                {
                    dialog.SetTitle("Information");
                    dialog.SetMessage(message);

                    dialog.SetButton("Close", (s, ev) => { okClicked = true; });  // Add the ok button

                    dialog.Show();
                }
            }

            return okClicked;
        }

        private void RequestPermission()
        {
            // From API 23 onward, writing system settings needs the user to grant it on a system
            // screen. This opens that screen for this package only when the grant is missing.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                if (!Android.Provider.Settings.System.CanWrite(Android.App.Application.Context))
                {
                    Intent intent = new Intent(Android.Provider.Settings.ActionManageWriteSettings);
                    // NewTask is required because the activity is started from the application
                    // context, not from an activity.
                    intent.AddFlags(ActivityFlags.NewTask);

                    intent.SetData(global::Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                    Android.App.Application.Context.StartActivity(intent);
                }
            }
        }

        //true NavigationBarheight
        // https://forums.xamarin.com/discussion/26259/how-do-i-get-screen-resolution-and-navigationbar-height


        public override Android.Content.Res.Resources Resources
        {
            // Resolves resources against a default Configuration, so the user's font scale and
            // other settings are not applied to this activity's resources. On API 25 and later a
            // new configuration context is created on every access, and on older versions the base
            // resources are updated in place.
            get
            {
                Android.Content.Res.Resources res = base.Resources;
                Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
                config.SetToDefaults();

                if ((int)Android.OS.Build.VERSION.SdkInt >= 25)
                {
                    return this.CreateConfigurationContext(config).Resources;
                }

                res.UpdateConfiguration(config, res.DisplayMetrics);
                return res;
            }
        }

        //  https://stackoverflow.com/questions/31887418/get-navigation-bar-height-on-android
        private double NavigationBarHeight
        {
            // Returns the navigation bar height in density-independent units, or 0 when the bar is
            // missing or any lookup throws. It sets the windowManager, display, metrics and
            // resources fields that GetNavigationBarHeight depends on, so it must run before that
            // method.
            get
            {
                try
                {
                    this.windowManager = Android.Runtime.Extensions.JavaCast<IWindowManager>(Xamarin.Essentials.Platform.CurrentActivity.GetSystemService("window"));
                    this.display = this.windowManager.DefaultDisplay;
                    this.metrics = new Android.Util.DisplayMetrics();

                    if ((int)Android.OS.Build.VERSION.SdkInt >= 18)
                    {
                        this.realMetrics = new Android.Util.DisplayMetrics();
                        this.display.GetMetrics(this.metrics);
                        // GetMetrics leaves out system decorations while GetRealMetrics includes
                        // them, so a difference between the two heights means an on-screen bar is
                        // present.
                        this.display.GetRealMetrics(this.realMetrics);

                        // A device without a NavigationBar shows the same height for both metrics.
                        if (this.metrics.HeightPixels == this.realMetrics.HeightPixels)
                        {
                            return 0;
                        }

                        this.resources = ((Context)Xamarin.Essentials.Platform.CurrentActivity).Resources;

                        return GetNavigationBarHeight();
                    }

                    this.resources = ((Context)Xamarin.Essentials.Platform.CurrentActivity).Resources;

                    // Check does an identifier exist for navigationBarHeight
                    NavigationBarId = this.resources.GetIdentifier("navigation_bar_height", "dimen", "android");
                    if (NavigationBarId > 0 && this.resources.GetBoolean(NavigationBarId))
                    {
                        return GetNavigationBarHeight();
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                return 0;
            }
        }

        /// <summary>
        /// True when the device has a hardware menu key. GetNavigationBarHeight treats such devices
        /// as having no on-screen bar.
        /// </summary>
        public bool HasPermanentMenuKey
        {
            get { return ViewConfiguration.Get(Forms.Context).HasPermanentMenuKey; }
        }


        /// <summary>
        /// Converts the system navigation_bar_height dimension from pixels to units by dividing by
        /// density. For example, 126 px at a density of 2.625 gives 48. It returns 0 when a
        /// permanent menu key exists or the resource id is not found.
        /// </summary>
        private double GetNavigationBarHeight()
        {
            // Check does an identifier exist for navigationBarHeight
            NavigationBarId = this.resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            if (!ViewConfiguration.Get(Xamarin.Essentials.Platform.CurrentActivity).HasPermanentMenuKey && NavigationBarId > 0)
            {

                return this.resources.GetDimensionPixelSize(NavigationBarId) / this.metrics.Density;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// The cached resource id: -1 until the first lookup, and 0 after a lookup that found
        /// nothing.
        /// </summary>
        int NavigationBarId = -1;

        private void OnStartWIFIManager(StartWIFIManager obj)
        {
            // The service is started only while ReaderConnection.WIFIManagerStarted is false. This
            // method does not set the flag itself.
            if (!DataController.ReaderConnection.WIFIManagerStarted)
            {
                Intent wifiManagerIntent = new Intent(this, typeof(DroidWIFIManagerService));
                this.StartService(wifiManagerIntent);
            }
        }

        private void OnStopWIFIManager(StopWIFIManager obj)
        {
            if (DataController.ReaderConnection.WIFIManagerStarted)
            {
                // The flag is cleared before StopService, so a second stop message arriving while
                // the service shuts down is ignored.
                DataController.ReaderConnection.WIFIManagerStarted = false;
                Intent wifiManagerIntent = new Intent(this, typeof(DroidWIFIManagerService));
                this.StopService(wifiManagerIntent);
            }
        }

    }      
}
