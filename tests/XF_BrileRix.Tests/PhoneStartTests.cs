using System;
using System.IO;
using PhoneStandIn;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace XF_BrileRix.Tests
{
    [Collection("App")]
    public class PhoneStartTests
    {
        // The start as the phone runs it (SplashActivity, MainActivity, App): the first page lists the saved readers
        // this phone may open, as BrilerixDoorDeviceViewModel stores them.
        [Fact]
        public void StartingThePhoneShowsMainViewWithTheSavedReaders()
        {
            Environment.SetEnvironmentVariable("XF_BRILERIX_PREFS", Path.Combine(Path.GetTempPath(), "phone-start-" + Guid.NewGuid() + ".json"));
            Preferences.Set("BrilerixDeviceList",
                "[{\"Name\":\"FRONTDOOR\",\"CommunicationType\":\"BLE\",\"DoorOpenPermission\":true}]");

            using var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true });
            Headless.Loop.RunUntil(() => phone.Screen().Contains("[0] FRONTDOOR"), 10000);
            var screen = phone.Screen();

            Assert.StartsWith("MainView", screen);
            Assert.Contains("[0] FRONTDOOR", screen);
            phone.Do("sleep"); // the app stops its Bluetooth and MQTT managers, as on a phone sent to the background
        }

        // A saved reader's door with the phone's Bluetooth off and no gateway: the app says Bluetooth is off.
        [Fact]
        public void OpeningADoorWithBluetoothOffSaysSo()
        {
            Environment.SetEnvironmentVariable("XF_BRILERIX_PREFS", Path.Combine(Path.GetTempPath(), "phone-bt-" + Guid.NewGuid() + ".json"));
            Preferences.Set("BrilerixDeviceList", "[{\"Name\":\"FRONTDOOR\",\"CommunicationType\":\"BLE\",\"DoorOpenPermission\":true}]");

            using var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true });
            phone.Do("bt off");

            Assert.Contains("popup BleErrorPopup \"\"\n  lblErrorMessage: Bluetooth off", phone.Do("row lvDoors 0"));
            phone.Do("sleep");
        }
    }
}
