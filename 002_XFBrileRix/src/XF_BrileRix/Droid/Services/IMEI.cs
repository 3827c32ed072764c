/*
 * Finds a device identifier and stores it in the shared DataController.cIMEI, and constructing an
 * IMEI object does all the work. A new value is only fetched when cIMEI is empty or holds the
 * all-zero value. On API 29 and above it is derived from the build serial or the Android ID. Older
 * devices read the IMEI, or the device ID, from TelephonyManager. Any identifier of exactly 15
 * characters is then forced to end in "C".
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Microsoft.AppCenter.Crashes;
using System;
using XF_BrileRix.Common;

namespace XF_BrileRix.Droid.Services
{
    /// <summary>
    /// Manages and check the IMEI number based on the device capabilities
    /// </summary>
    public class IMEI
    {
        /// Called constructor
        [Obsolete]
        public IMEI() => Init();

        /// <summary>
        /// DataController.cIMEI must be non-null on entry, because its Length is read directly.
        /// </summary>
        [Obsolete]
        private void Init()
        {
            //Get the phone IMEI Number
            if (DataController.cIMEI.Length == 0 || DataController.cIMEI == "000000000000000")
            {
                //Get the IMEI via the TelephonyManager getImei
                TelephonyManager mgr = (TelephonyManager)Application.Context.GetSystemService(Context.TelephonyService);

                // If the lookup throws, the code falls back to DeviceId, then to the all-zero
                // value if that also throws. The original error is reported either way.
                try
                {
                    if ((int)Build.VERSION.SdkInt >= 29)
                        DataController.cIMEI = GetSerial();
                    else
                    {
                        var imei = mgr.Imei;

                        if (imei == null)
                            imei = mgr.DeviceId; //this is imei device id

                        DataController.cIMEI = imei ?? "";
                    }
                }
                catch (Exception ex)
                {
#pragma warning disable CS0168 // Variable is declared but never used
                    try { DataController.cIMEI = mgr.DeviceId; } catch { DataController.cIMEI = "000000000000000"; }
#pragma warning restore CS0168 // Variable is declared but never used

                    Crashes.TrackError(ex);
                }
            }

            if (DataController.cIMEI.Length > 0)
            {
                // The last character is replaced with "C" only for 15-character values, so
                // "123456789012345" becomes "12345678901234C". Other lengths are left unchanged.
                if (DataController.cIMEI.Length == 15)
                {
                    if (DataController.cIMEI.Substring(14, 1) != "C")
                    {
                        DataController.cIMEI = DataController.cIMEI.Substring(0, 14) + "C";
                    }
                }
            }
        }

        [Obsolete]
        private string GetSerial()
        {
            string serial = string.Empty;
            if (!string.IsNullOrWhiteSpace(serial))
                return serial;
            serial = Build.Serial;
            // Build.Serial is used when it is not blank and not "unknown" or "UNKNOWN".
            if (!string.IsNullOrWhiteSpace(serial) && !(serial == "unknown" || serial == "UNKNOWN")) // filters out invalid serials
                return Rutine.ReplaceLeadingZeros(serial, "C");
            try
            {
                // Otherwise the trimmed Android ID is turned into digits. Each digit is kept, and
                // every other character is replaced by its decimal character code, so "a1" gives
                // "97" and then "971".
                serial = Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId).Trim();

                var lowSerial = string.Empty;

                var counter = 0;

                while (counter < serial.Length)
                {
                    var singleChar = serial[counter];
                    if (char.IsDigit(singleChar))
                        lowSerial += singleChar;

                    else
                        lowSerial += ((int)singleChar).ToString();

                    // Conversion stops as soon as more than 14 digits have been collected.
                    if (lowSerial.Length > 14)
                        break;

                    counter++;
                }

                // With more than 14 digits, the first 14 plus "C" form a 15-character identifier.
                // With 14 or fewer, the trimmed Android ID itself is kept.
                if (lowSerial.Length > 14)
                    serial = lowSerial.Substring(0, 14) + "C";
            }
            catch (Exception ex)
            {
                serial = "";
                Crashes.TrackError(ex);
            }
            return Rutine.ReplaceLeadingZeros(serial, "C");
        }
    }
}
