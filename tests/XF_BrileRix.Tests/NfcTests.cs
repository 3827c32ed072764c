/*
 * Covers NFC pairing, unlock and the phone id through PhoneSession, with `nfc reader` making the
 * reader present its own tag. Results subscribes to NfcStateChanged only while one action runs, so
 * each list holds that action's results alone. Several tests change static Phone settings or
 * DataController.cIMEI. They put the old values back in finally blocks, because these values
 * outlive the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.StandIn;
using PhoneStandIn;
using Xamarin.Forms;
using XF_BrileRix.Messages;
using Xunit;
using static XF_BrileRix.Evbevio;

namespace XF_BrileRix.Tests
{
    /// <summary>NFC and the phone's identity: tags touched through the phone stand-in, the reader's own NFC
    /// field (`nfc reader`) reading what the phone writes.</summary>
    [Collection("App")]
    public class NfcTests
    {
        /// <summary>
        /// Subscriber identity for the NfcStateChanged handler, so Results removes only its own
        /// subscription.
        /// </summary>
        readonly object _listener = new object();

        /// <summary>
        /// Starts without the broker, because these tests use only NFC and the reader.
        /// </summary>
        static PhoneSession Start() => PhoneSession.Start(new PhoneOptions { NoBroker = true });

        /// <summary>The NFC results MainActivity sends while the action runs.</summary>
        List<NfcResult> Results(PhoneSession phone, string action)
        {
            var results = new List<NfcResult>();
            MessagingCenter.Subscribe<NfcStateChanged>(_listener, MessageCenterMsgs.NfcStateChanged.ToString(), m => results.Add(m.NfcResultState));
            try
            {
                phone.Do(action);
            }
            finally
            {
                // Unsubscribing in finally keeps a failing action from leaving a handler attached
                // to a list no one reads.
                MessagingCenter.Unsubscribe<NfcStateChanged>(_listener, MessageCenterMsgs.NfcStateChanged.ToString());
            }
            return results;
        }

        [Fact]
        public void ThePhoneIsPairedByTheReadersTag()
        {
            using var phone = Start();
            // Puts the reader in the state where it waits for a phone; its tag then leads to
            // PairWriteSuccess.
            phone.Do("reader learn");
            Assert.Equal(new[] { NfcResult.PairWriteSuccess }, Results(phone, "nfc reader"));
            Assert.Contains("Phone paired with the reader over NFC", Phone.Toasts);
            Assert.Contains("sound_basic", Phone.SoundsPlayed);
            Assert.Contains(phone.Reader.Reader.State.Phones, p => p.Imei == DataController.cIMEI);
        }

        [Fact]
        public void APairedPhoneUnlocksWithTheTag()
        {
            using var phone = Start();
            phone.Do("reader learn");
            // The first touch pairs the phone and ends the reader's wait.
            phone.Do("nfc reader");
            string screen = phone.Do("nfc reader");    // the reader no longer waits for a phone: unlock
            Assert.Contains("[reader] door opened by phone", screen);
            Assert.Contains("toast: Unlock written to the reader over NFC", screen);
            Assert.Contains(phone.Reader.Reader.State.Log, l => l.Type == 10);
        }

        [Fact]
        public void AnUnknownUriIsAPairingErrorAndWithNfcOffNoTagArrives()
        {
            using var phone = Start();
            // A URI that is not the reader's tag is still handled as a pairing attempt and
            // reported as PairWriteError.
            Assert.Equal(new[] { NfcResult.PairWriteError }, Results(phone, "nfc https://www.example.com/door"));
            Phone.NfcEnabled = false;
            try
            {
                // Going to sleep and resuming makes the app check NFC again, so NfcAvailable turns
                // false.
                phone.Do("sleep");
                phone.Do("resume");                    // MainActivity.OnResume finds NFC off
                Assert.False(DataController.SystemSettings.NfcAvailable);
                phone.Do("reader learn");
                // With NFC off no tag reaches the app: no result is sent and the reader learns no
                // phone.
                Assert.Empty(Results(phone, "nfc reader"));
                Assert.Empty(phone.Reader.Reader.State.Phones);
            }
            finally
            {
                Phone.NfcEnabled = true;
            }
        }

        [Fact]
        public void ThePhonesIdComesFromItsAndroidId()
        {
            // A new data directory holding its own android_id file, so the id is read from this
            // file.
            string dataDir = Path.Combine(Path.GetTempPath(), "android-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            File.WriteAllText(Path.Combine(dataDir, "android_id"), "9a3f12bcd0000000");
            string before = Phone.DataDir;
            // DataDir is static; the finally block restores it for later tests.
            Phone.DataDir = dataDir;
            DataController.cIMEI = "";                 // a fresh start of the app
            try
            {
                using var phone = Start();
                Assert.Equal("99731021298991L", DataController.cIMEI);   // letters as char codes, 14 digits and "L"
            }
            finally
            {
                Phone.DataDir = before;
            }
        }

        [Fact]
        public void AnOlderPhoneWithoutAnImeiStillStarts()
        {
            int sdk = Phone.SdkInt;
            string imei = Phone.Imei;
            // SDK 28 with no IMEI takes the path for older phones; the app must still reach the
            // main page and leave cIMEI empty.
            Phone.SdkInt = 28;
            Phone.Imei = null;                          // no telephony: neither Imei nor DeviceId
            DataController.cIMEI = "";
            try
            {
                using var phone = Start();
                Assert.Contains("Open door", phone.Do("show"));
                Assert.Equal("", DataController.cIMEI);
            }
            finally
            {
                Phone.SdkInt = sdk;
                Phone.Imei = imei;
                // Cleared again so the next test's start computes the id afresh.
                DataController.cIMEI = "";
            }
        }
    }
}
