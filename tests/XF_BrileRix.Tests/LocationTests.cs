using System.IO;
using System.Linq;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>Geofence door opening, the door's position on the map and the location tester, through the
    /// phone stand-in against the reader stand-in.</summary>
    [Collection("App")]
    public class LocationTests
    {
        const string Door = "48.2 16.37", Away = "48.205 16.37";   // 556 m apart; the fence is 100 m

        const string Reader = "{ \"Name\": \"FRONTDOOR\", \"Ssid\": \"iN00FRONTDOOR\", \"Password\": \"abcd1234\","
            + " \"Info\": { \"Peripheral\": 1, \"MainFirmware\": \"1.6.190\", \"IoFirmware\": \"1.2.60\" } }";

        /// <summary>The app started with FRONTDOOR saved as a BLE reader this phone opens (FIELDS: more of its saved
        /// fields), the phone at AT.</summary>
        static PhoneSession Start(string at, string fields = "")
        {
            string dir = AppCollection.SeedPhone(Reader, "[{\"Name\":\"FRONTDOOR\",\"SSID\":\"iN00FRONTDOOR\",\"Password\":\"abcd1234\","
                + "\"CommunicationType\":1,\"DoorOpenPermission\":true,\"DeviceUuid\":\"" + AppCollection.BleId("C0:FF:EE:00:00:01") + "\"" + fields + "}]");
            var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true, ReaderState = Path.Combine(dir, "reader.json") });
            AppCollection.HoldThisPhone(phone.Reader.Reader.State);
            phone.Do("location " + at);
            return phone;
        }

        const string GeofenceAtTheDoor = ",\"DoorOpenMode\":1,\"Latitude\":48.2,\"Longitude\":16.37";

        /// <summary>Standing at the door, the reader's settings page in admin mode: the door-open mode set to the
        /// geofence, stored with the phone's position, and the location service started.</summary>
        static PhoneSession GeofenceSetAtTheDoor()
        {
            var phone = Start(Door);
            AppCollection.EnterAdminMode(phone);
            phone.Do("tap Settings");
            phone.Do("wait 1500");
            phone.Do("pick pickerDoorOpenMode 1");
            return phone;
        }

        static int Openings(PhoneSession phone) => phone.Reader.Reader.State.Log.Count(l => l.Type == 10);

        // The service's first reading comes inside; the geofence tells of leaving only after three readings outside.
        [Fact]
        public void TheGeofenceOpensTheDoorOnEnteringAndNotAgainAfterAShortWayOut()
        {
            using var phone = GeofenceSetAtTheDoor();
            phone.Do("wait 2000");
            Assert.Equal(1, Openings(phone));

            phone.Do("location " + Away);
            phone.Do("wait 10000");
            phone.Do("location " + Door);
            phone.Do("wait 10000");
            Assert.Equal(1, Openings(phone));
        }

        [Fact]
        public void AfterThreeReadingsOutsideTheDoorOpensAgainOnComingBack()
        {
            using var phone = Start(Door, GeofenceAtTheDoor);
            phone.Do("boot");
            phone.Do("wait 1000");
            phone.Do("location " + Away);
            phone.Do("wait 31000");                    // three readings outside; the next after 15 s (200-1000 m)
            phone.Do("location " + Door);
            phone.Do("wait 20000");
            Assert.Equal(2, Openings(phone));
        }

        [Fact]
        public void TheDoorsPositionIsSavedFromThePhoneAndShownOnTheMap()
        {
            using var phone = GeofenceSetAtTheDoor();
            phone.Do("location 48.2003 16.37");
            Assert.Contains("btnSetGeoLocation", phone.Do("wait 10000"));   // the service's next reading
            phone.Do("back");
            phone.Do("tap Settings");                                         // opened again: the door's position stays
            Assert.Contains("\"Latitude\":48.2,\"Longitude\":16.37", Xamarin.Essentials.Preferences.Get("BrilerixDeviceList", ""));
            Assert.Contains("toast: Nova lokacija vrat je shranjena", phone.Do("tap btnSetGeoLocation"));
            Assert.Contains("map: map at 48.2003,16.37, circle 150 m around 48.2003,16.37", phone.Do("tap btnShowGeoLocation"));
        }

        // Nothing in this app opens the location tester: its own app made the tabs its main page, as here.
        [Fact]
        public void TheLocationTesterShowsHomeWithItsRadiusAndLogsEnteringTheArea()
        {
            using var phone = Start(Away);
            Xamarin.Forms.Application.Current.MainPage = new Views.MainTabbedPage();
            phone.Do("tap Settings");
            phone.Do("tap Clear data");
            phone.Do("location " + Door);
            Assert.Contains("LocationEntry: entry \"48.2;16.37\"", phone.Do("tap Save current location"));
            Assert.Contains("map: map at 48.2,16.37, circle 50 m around 48.2,16.37", phone.Do("tap Map"));
            phone.Do("wait 6000");
            phone.Do("tap Settings");
            Assert.Contains("GEOFENCE in : Lat=48.2, Long=16.37", phone.Do("tap Read Data"));
            Assert.Contains("alert: Info | Location always granted, all ok", phone.Do("tap Permissions check?"));
        }

        [Fact]
        public void AfterARestartTheBootReceiverStartsTheServiceThatOpensOnArrival()
        {
            using var phone = Start(Away, GeofenceAtTheDoor);
            // the reader knows this phone (its id as the app resolved it) as Ana's phone 3
            var held = phone.Reader.Reader.State.Phones.Single(p => p.Imei == DataController.cIMEI);
            (held.Id, held.UserIx) = (3, 1);
            Assert.Contains("(the app is closed)", phone.Do("boot"));
            phone.Do("wait 1000");
            phone.Do("location " + Door);
            Assert.DoesNotContain("crash:", phone.Do("wait 10000"));   // the service went to the foreground in time
            Assert.Equal(1, Openings(phone));
            var opened = phone.Reader.Reader.State.Log.Single(l => l.Type == 10);
            Assert.Equal((1, 3), (opened.UserIx, opened.AuthId));     // the phone's id after the restart, no activity run
        }
    }
}
