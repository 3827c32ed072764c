using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Xunit;

namespace XF_BrileRix.Tests
{
    /// <summary>Tests that start the app share Forms' process-wide state, so they run one at a time.</summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
        /// <summary>A fresh folder holding the reader stand-in's state (reader.json) and the phone's preferences with
        /// savedList as its saved readers (prefs.json, which XF_BRILERIX_PREFS now names).</summary>
        public static string SeedPhone(string readerState, string savedList)
        {
            string dir = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "reader.json"), readerState);
            File.WriteAllText(Path.Combine(dir, "prefs.json"), "{\"BrilerixDeviceList\":" + JsonSerializer.Serialize(savedList) + "}");
            Environment.SetEnvironmentVariable("XF_BRILERIX_PREFS", Path.Combine(dir, "prefs.json"));
            return dir;
        }

        /// <summary>From the door list: the reader list once the scan has found the saved reader, its first row, Connect.</summary>
        public static void EnterAdminMode(PhoneStandIn.PhoneSession phone)
        {
            phone.Do("tap leftButtonLayout");
            phone.Do("wait 3000");
            phone.Do("row lvDevices 0");
            phone.Do("tap btnConnect");
            phone.Do("wait 3000");
        }

        /// <summary>The reader holds this phone, as a paired phone is held: the id the app made of its Android ID.</summary>
        public static void HoldThisPhone(DoorDevice.DeviceState reader) =>
            reader.Phones.Add(new DoorDevice.PhoneRecord { Imei = DataController.cIMEI });

        /// <summary>The id the phone's Bluetooth gives a reader, from the reader's Bluetooth address.</summary>
        public static Guid BleId(string address) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes("reader " + address)));
    }
}
