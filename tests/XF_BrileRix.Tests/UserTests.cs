/*
 * Drives the app's users page end to end through a phone session, typing, tapping and answering
 * alerts by name, then checks both the screen text and the reader's stored state. OpenUsers seeds
 * a reader from a JSON state and a saved reader entry, starts the phone without a broker, enters
 * admin mode and opens Users. The seed gives Ana an admin finger and a keypad code, plus Bor, a
 * timer, and one finger and one keypad code owned by user index 255. Each test covers one flow:
 * adding, renaming, disabling and deleting users, moving the admin finger to another user,
 * enrolling fingers, codes and NFC phones and setting their relays, giving a timer, and handling
 * items of no user.
 */
using System;
using System.IO;
using System.Linq;
using PhoneStandIn;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>Users, their fingers, keypad codes, NFC phones and timer, and the items of no user, through the
    /// phone stand-in against the reader stand-in.</summary>
    [Collection("App")]
    public class UserTests
    {
        // A set-up reader FRONTDOOR with current firmware and NFC (no gateway); Ana (id 1) with her left pinky (finger 6, the
        // admin's) and keypad code 1234, Bor (id 2);
        // a finger and a keypad code of no user; one timer for users.
        const string Seed = @"{ ""Name"": ""FRONTDOOR"", ""Info"": { ""MainFirmware"": ""1.6.190"", ""IoFirmware"": ""1.2.60"", ""Peripheral"": 1 },
            ""System"": { ""KeyLength"": 4 },
            ""Users"": [ { ""Id"": 1, ""Name"": ""Ana"" }, { ""Id"": 2, ""Name"": ""Bor"" } ],
            ""Fingers"": [ { ""Id"": 5, ""UserIx"": 255, ""FingerNo"": 0 }, { ""Id"": 6, ""UserIx"": 1, ""FingerNo"": 1, ""Role"": 1 } ],
            ""Keycodes"": [ { ""Id"": 2, ""UserIx"": 1, ""Code"": ""1234"" }, { ""Id"": 3, ""UserIx"": 255, ""Code"": ""5555"" } ],
            ""Timers"": [ { ""Id"": 1, ""Name"": ""Office"", ""TStart"": 28800, ""TEnd"": 61200, ""MDay"": 31, ""Io"": 0 } ] }";

        /// <summary>The app started against the seeded reader, connected through the saved reader, on the users page.</summary>
        static PhoneSession OpenUsers(string reader = Seed, string saved = "")
        {
            // The saved reader entry is a one-element JSON array; saved is spliced in before its
            // closing brace, so it must start with a comma, as ",\"DoorOpenPermission\":true"
            // does.
            string dir = AppCollection.SeedPhone(reader, "[{\"Name\":\"FRONTDOOR\",\"SSID\":\"iN00FRONTDOOR\",\"Password\":\"12345678\",\"CommunicationType\":1" + saved + "}]");
            // The phone loads the reader state SeedPhone wrote into dir; NoBroker keeps the
            // session off MQTT.
            var phone = PhoneSession.Start(new PhoneOptions { NoBroker = true, ReaderState = Path.Combine(dir, "reader.json") });
            AppCollection.EnterAdminMode(phone);
            phone.Do("tap Users");
            return phone;
        }

        /// <summary>
        /// Reads the reader host's live state, so assertions see what the app actually wrote to the
        /// reader.
        /// </summary>
        static DoorDevice.DeviceState Reader(PhoneSession phone) => phone.Reader.Reader.State;

        [Fact]
        public void AddUserRefusesAnEmptyAndATakenName()
        {
            using var phone = OpenUsers();
            phone.Do("tap btnAddNewUserStack");
            // An empty name is refused before the duplicate check runs.
            Assert.Contains("toast: Enter the user name", phone.Do("tap btnConfirm"));
            phone.Do("type txtUserName ana");
            // "ana" collides with the seeded "Ana", so the name check ignores case.
            Assert.Contains("toast: A user with this name already exists.", phone.Do("tap btnConfirm"));
            phone.Do("type txtUserName cid");
            string screen = phone.Do("tap btnConfirm");

            Assert.Contains("toast: User added.", screen);
            Assert.Contains("| Cid |", screen);
            // Checked on the reader too, not only in the list, so the add reached the device.
            Assert.Contains(Reader(phone).Users, u => u.Name == "Cid");
        }

        [Fact]
        public void RenameAndDisableThenEnableAUser()
        {
            using var phone = OpenUsers();
            phone.Do("row LvUserList 0");
            phone.Do("type txtUserName ČČČČČČČČČČ");
            // Each Č is 2 UTF-8 bytes, so ten of them are 20 bytes and only eight fit in 16.
            Assert.Contains("txtUserName: entry \"ČČČČČČČČ\"", phone.Do("show"));   // cut to the reader's 16 bytes, not 16 characters
            // "Ana Maria Lop" is 13 bytes and the emoji 4 more, making 17; the emoji is dropped
            // whole instead of keeping one surrogate half.
            Assert.Contains("txtUserName: entry \"Ana Maria Lop\"", phone.Do("type txtUserName Ana Maria Lop😀"));   // a character of two UTF-16 halves goes whole
            phone.Do("type txtUserName Anna");
            phone.Do("toggle swEnabled");
            // Leaving the page is what saves both the new name and the disabled switch, checked on
            // the reader below.
            Assert.Contains("UsersList", phone.Do("tap leftButtonLayout"));
            Assert.Equal(("Anna", false), (Reader(phone).Users[0].Name, Reader(phone).Users[0].Enabled));

            phone.Do("row LvUserList 0");
            phone.Do("toggle swEnabled");
            Assert.Contains("toast: User enabled.", phone.Do("tap leftButtonLayout"));
            Assert.True(Reader(phone).Users[0].Enabled);
        }

        [Fact]
        public void DeleteAUser()
        {
            using var phone = OpenUsers();
            phone.Do("row LvUserList 1");
            // Row 1 is Bor, who has no admin finger, so the warning here is the plain delete
            // confirmation.
            Assert.Contains("alert: Warning", phone.Do("tap Remove"));
            string screen = phone.Do("alert yes");

            Assert.Contains("LvUserList: list (1 rows)", screen);
            Assert.DoesNotContain(Reader(phone).Users, u => u.Id == 2);
        }

        [Fact]
        public void AnAdminUserIsNotDeletedAndItsAdminFingerIsMovedToAnotherUser()
        {
            using var phone = OpenUsers();
            phone.Do("row LvUserList 0");
            // Ana owns finger 6 with Role 1, which makes her the administrator and blocks her
            // deletion even after confirming.
            Assert.Contains("alert: Warning | The administrator user cannot be deleted.", phone.Do("tap Remove"));
            phone.Do("alert yes");
            Assert.Contains(Reader(phone).Users, u => u.Id == 1);

            phone.Do("tap FingerSection");
            phone.Do("tap btnFinger01");
            Assert.Contains("popup AdminFingerDeletePopup", phone.Do("tap btnDelete"));
            // Deleting the admin finger opens a user picker instead of deleting it; row 1 picks
            // Bor (user index 2).
            Assert.Contains("popup UserSelectPopup", phone.Do("tap btnConfirm"));
            phone.Do("row LvUserList 1");
            Assert.Contains("imgFinger03_admin: image admin_small", phone.Do("tap btnFinger03"));   // on Bor's hand
            // The finger keeps its id 6 and only its owner and finger number change.
            Assert.Contains(Reader(phone).Fingers, f => f.Id == 6 && f.UserIx == 2 && f.FingerNo == 3);
        }

        [Fact]
        public void EnrolAFingerSetItsRelaysAndDeleteIt()
        {
            using var phone = OpenUsers();
            phone.Do("row LvUserList 0");
            phone.Do("tap FingerSection");
            phone.Do("tap btnFinger02");
            // Enrolment takes two placements of the same finger, id 77; the first only asks for
            // the finger again.
            Assert.Contains("Lift the finger and place it on the sensor again.", phone.Do("reader finger 77"));
            Assert.Contains("The fingerprint has been saved.", phone.Do("reader finger 77"));
            Assert.Contains(Reader(phone).Fingers, f => f.Id == 77 && f.UserIx == 1 && f.FingerNo == 2);

            phone.Do("toggle swMainDoorRelay");
            var finger = Reader(phone).Fingers.Single(f => f.Id == 77);
            // Turning off the main door relay leaves the finger with no relay and inactive.
            Assert.Equal((0, 0), (finger.Io, finger.Active));

            phone.Do("tap btnDelete");
            Assert.Contains("toast: Fingerprint deleted.", phone.Do("alert yes"));
            Assert.DoesNotContain(Reader(phone).Fingers, f => f.Id == 77);
        }

        [Fact]
        public void AddAKeypadCodeSetItsRelaysAndDeleteIt()
        {
            using var phone = OpenUsers();
            phone.Do("row LvUserList 1");
            phone.Do("tap Add keypad code");
            // The code is entered on the reader's keypad, and the app reports it as saved.
            Assert.Contains("The keypad code has been saved.", phone.Do("reader code 4321"));
            phone.Do("tap btnClose");
            Assert.Contains("Code 4321", phone.Do("row LvKeycodeList 0"));

            phone.Do("toggle swMainDoorRelay");
            // After the toggle the code opens no relay (Io 0).
            Assert.Equal(0, Reader(phone).Keycodes.Single(k => k.Code == "4321").Io);

            phone.Do("tap Remove");
            phone.Do("alert yes");
            Assert.DoesNotContain(Reader(phone).Keycodes, k => k.Code == "4321");
        }

        [Fact]
        public void TypeAKeypadCodeOnThePhone()
        {
            using var phone = OpenUsers();
            phone.Do("row LvUserList 1");
            phone.Do("tap Add keypad code");
            phone.Do("type txtKeycode 123");
            // Three digits are refused because the seed sets KeyLength to 4.
            Assert.Contains("lblHelp: Keypad code length: 4", phone.Do("tap btnConfirm"));
            phone.Do("type txtKeycode 7177");
            // 7177 is refused for repeated digits, while 7178, with one digit fewer repeated, is
            // accepted.
            Assert.Contains("lblHelp: The code has too many repeated digits.", phone.Do("tap btnConfirm"));
            phone.Do("type txtKeycode 7178");
            Assert.Contains("The keypad code has been saved.", phone.Do("tap btnConfirm"));
            Assert.Contains("Code 7178", phone.Do("tap btnClose"));
            // A code typed on the phone belongs to Bor (index 2) and starts with Io 1.
            Assert.Contains(Reader(phone).Keycodes, k => k.Code == "7178" && k.UserIx == 2 && k.Io == 1);
        }

        [Fact]
        public void AddAnNfcPhoneSetItsRelaysAndDeleteIt()
        {
            using var phone = OpenUsers();
            phone.Do("row LvUserList 0");
            phone.Do("tap Add NFC phone");
            // The phone is presented to the reader by its IMEI and is stored for Ana (index 1).
            Assert.Contains("The NFC phone has been saved.", phone.Do("reader phone 356938035643809"));
            Assert.Contains(Reader(phone).Phones, p => p.Imei == "356938035643809" && p.UserIx == 1);
            phone.Do("tap btnClose");

            phone.Do("row LvNfcDeviceList 0");
            phone.Do("toggle swMainDoorRelay");
            // Single also proves that enrolment added exactly one phone.
            Assert.Equal(0, Reader(phone).Phones.Single().Io);

            phone.Do("tap Remove");
            phone.Do("alert yes");
            Assert.Empty(Reader(phone).Phones);
        }

        [Fact]
        public void GiveAUsersItemsATimer()
        {
            using var phone = OpenUsers();
            phone.Do("row LvUserList 0");
            phone.Do("tap lblTimerButton");
            // Choosing the timer's row gives it to the user; the button then shows the timer's
            // name.
            Assert.Contains("lblTimerButton: Timer: Office", phone.Do("row LvTimerList 0"));

            var code = Reader(phone).Keycodes.Single(k => k.Code == "1234");
            // Ana's keypad code gets timer 1, the seeded Office, enabled.
            Assert.Equal((1, 1), (code.Timerx, code.TimerxEn));
        }

        [Fact]
        public void ItemsOfNoUserAreListedSetDeletedAndAssigned()
        {
            using var phone = OpenUsers();
            string list = phone.Do("tap No user");
            // The two rows are finger 5 and keypad code 3, both with UserIx 255.
            Assert.Contains("LvNonUserItem: list (2 rows)", list);

            phone.Do("row LvNonUserItem 1");
            phone.Do("toggle swMainDoorRelay");
            // Row 1 is the keypad code 5555; turning off its relay changes only that code.
            Assert.Equal(0, Reader(phone).Keycodes.Single(k => k.Id == 3).Io);
            phone.Do("tap SectionUser");
            Assert.Contains("Code 5555", phone.Do("row LvUserList 0"));
            // Assigning from the user section moves the code to Ana, index 1, so it leaves the
            // no-user list.
            Assert.Equal(1, Reader(phone).Keycodes.Single(k => k.Id == 3).UserIx);

            phone.Do("tap leftButtonLayout");
            phone.Do("tap No user");
            phone.Do("row LvNonUserItem 0");
            phone.Do("tap btnDelete");
            phone.Do("alert yes");
            // Row 0 is now the only no-user item left, finger 5.
            Assert.DoesNotContain(Reader(phone).Fingers, f => f.Id == 5);
        }

        [Fact]
        public void DeletingAnotherPhoneOfNoUserLeavesThisPhoneItsDoorOpening()
        {
            // TrimEnd strips the final " }" and stops at "]", so the Phones array is appended as
            // one more property of the seed object.
            using var phone = OpenUsers(Seed.TrimEnd('}', ' ') + @", ""Phones"": [ { ""Id"": 4, ""UserIx"": 255, ""Imei"": ""356938035643809"" } ] }",
                ",\"DoorOpenPermission\":true");
            string list = phone.Do("tap No user");
            // The seeded phone shows as row 1 of the no-user list, after finger 5 and before
            // keypad code 3.
            Assert.Contains("[1] image nfc_gray | 356938035643809", list);
            phone.Do("row LvNonUserItem 1");
            phone.Do("tap btnDelete");
            phone.Do("alert yes");
            Assert.Empty(Reader(phone).Phones);
            // The saved entry's DoorOpenPermission, given as true by OpenUsers, must still be true
            // after that phone is deleted.
            Assert.True(DataController.ReaderConnection.BrilerixDoorDevices.BrilerixDoorDeviceList[0].DoorOpenPermission);
        }
    }
}
