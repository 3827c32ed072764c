/*
 * Keeps the app's list of door devices and two lists of devices found nearby, and saves and loads
 * the device list to and from local storage. Every change to the three collections raises
 * property-changed for that collection and for DataSync, so bound views refresh. Saving writes the
 * whole list as JSON under the "BrilerixDeviceList" preference key. Loading reads that preference
 * first and falls back to XML kept under the same key in Application.Current.Properties. While a
 * load or save runs, DataSync is true, and it goes back to false in a finally block.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using XF_BrileRix.Common;

namespace XF_BrileRix
{
    public class BrilerixDoorDeviceViewModel : BaseViewModel
    {
        const string deviceListFilename = "DoorDeviceList.xml";
        const string deviceListFilePath = "/storage/emulated/0/Download";

        public ObservableCollection<BrilerixDoorDevice> BrilerixDoorDeviceList { get; set; }
        public ThreadSafeBindableCollection<BrilerixDoorDevice> FoundDoorDeviceList { get; set; }
        public ThreadSafeBindableCollection<BrilerixDoorDevice> FoundNewDoorDeviceList { get; set; }
        /// <summary>
        /// Starts true, so bound views see a sync in progress until the first load or save clears
        /// it.
        /// </summary>
        private bool _dataSync = true;

        public bool DataSync
        {
            get { return _dataSync; }
            set
            {
                _dataSync = value;
                OnPropertyChanged("DataSync");
            }
        }

        /// <summary>
        /// Both found-device lists share one handler, so a change to either one raises
        /// notifications for both lists and for DataSync.
        /// </summary>
        public BrilerixDoorDeviceViewModel()
        {
            BrilerixDoorDeviceList = new ObservableCollection<BrilerixDoorDevice>();
            FoundDoorDeviceList = new ThreadSafeBindableCollection<BrilerixDoorDevice>();
            FoundNewDoorDeviceList = new ThreadSafeBindableCollection<BrilerixDoorDevice>();
            BrilerixDoorDeviceList.CollectionChanged += BrilerixDoorDeviceList_CollectionChanged;
            FoundDoorDeviceList.CollectionChanged += NewDoorDeviceList_CollectionChanged;
            FoundNewDoorDeviceList.CollectionChanged += NewDoorDeviceList_CollectionChanged;
            // Each collection is registered for cross-thread binding with a null lock context and
            // the callback from the base class, so items can be added off the UI thread.
            BindingBase.EnableCollectionSynchronization(BrilerixDoorDeviceList, null, ThreadSafeBindableCollectionCallback);
            BindingBase.EnableCollectionSynchronization(FoundDoorDeviceList, null, ThreadSafeBindableCollectionCallback);
            BindingBase.EnableCollectionSynchronization(FoundNewDoorDeviceList, null, ThreadSafeBindableCollectionCallback);
        }
        private void NewDoorDeviceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("FoundDoorDeviceList");
            OnPropertyChanged("FoundNewDoorDeviceList");
            OnPropertyChanged("DataSync");
        }
        private void BrilerixDoorDeviceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("BrilerixDoorDeviceList");
            OnPropertyChanged("DataSync");
        }

        /// <summary>
        /// Adds the device only when no device in the list has the same SSID, and returns whether
        /// it was added. For example, with iN00A already listed, adding another iN00A returns false
        /// and leaves the list unchanged. The argument must not be null, because its SSID is read
        /// for every entry in the list.
        /// </summary>
        public bool AddNewDevice(BrilerixDoorDevice device)
        {
            bool hasSerial = false;
            // Loops over a ToList snapshot, so a change made to the collection on another thread
            // cannot break the loop.
            foreach (BrilerixDoorDevice d in BrilerixDoorDeviceList.ToList())
            {
                if (d != null && d.SSID == device.SSID)
                {
                    hasSerial = true;
                    break;
                }
            }
            if (!hasSerial)
            {
                BrilerixDoorDeviceList.Add(device);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merges stored devices into BrilerixDoorDeviceList, skipping any SSID already present. If
        /// the JSON preference exists, only that source is read and the method returns. The XML in
        /// Application.Current.Properties is read only when the preference key is absent.
        /// </summary>
        public async Task LoadDoorDeviceListLocal()
        {
            DataSync = true;
            try
            {
                string content = null;
                // Counts the devices actually added in this call, which the wait loops below
                // compare with the list size.
                int count = 0;
                if (Preferences.ContainsKey("BrilerixDeviceList"))
                {
                    content = Preferences.Get("BrilerixDeviceList", null).ToString();
                    // Each device is checked against the list as it grows, so duplicates inside
                    // the stored data are dropped as well. For example, stored [A:X, B:X] into an
                    // empty list adds only A, and count ends at 1.
                    JsonConvert.DeserializeObject<List<BrilerixDoorDevice>>(content).ForEach(device =>
                    {
                        bool hasSerial = false;
                        foreach (BrilerixDoorDevice d in BrilerixDoorDeviceList)
                        {
                            if (d != null && device != null && d.SSID == device.SSID)
                            {
                                hasSerial = true;
                                break;
                            }
                        }
                        if (!hasSerial)
                        {
                            BrilerixDoorDeviceList.Add(device);
                            count++;
                        }
                    });
                    // Polls every 100 ms until the list holds at least count items, then returns
                    // without reading the XML fallback.
                    while (BrilerixDoorDeviceList.Count < count)
                    {
                        await Task.Delay(100);
                    }
                    return;
                }
                try
                {

                    // Waits half a second before it reads the application properties.
                    await Task.Delay(500);
                    if (Application.Current.Properties.ContainsKey("BrilerixDeviceList"))
                    {
                        content = Application.Current.Properties["BrilerixDeviceList"].ToString();
                    }

                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(List<BrilerixDoorDevice>));
                        using (System.IO.StringReader doorDeviceReader = new System.IO.StringReader(content))
                        {
                            ((List<BrilerixDoorDevice>)reader.Deserialize(doorDeviceReader)).ForEach(device =>
                            {
                                bool hasSerial = false;
                                foreach (BrilerixDoorDevice d in BrilerixDoorDeviceList)
                                {
                                    if (d != null && device != null && d.SSID == device.SSID)
                                    {
                                        hasSerial = true;
                                        break;
                                    }
                                }
                                if (!hasSerial)
                                {
                                    BrilerixDoorDeviceList.Add(device);
                                    count++;
                                }
                            });
                        }
                        while (BrilerixDoorDeviceList.Count < count)
                        {
                            await Task.Delay(100);
                        }
                    }
                }
                catch (Exception ex) { Crashes.TrackError(ex); }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Rutine.LongToast("Error loading reader list data");
                Rutine.LongToast(e.Message);
            }
            finally
            {
                // Runs on every exit, including the early return after the preference path, so
                // DataSync never stays true.
                DataSync = false;
            }
        }
        /// <summary>
        /// Reads the XML device list from Application.Current.Properties without changing
        /// BrilerixDoorDeviceList. It returns null when the key is missing, when the content is
        /// blank or whitespace, or when deserialization throws, and the exception is reported to
        /// Crashes.
        /// </summary>
        public List<BrilerixDoorDevice> LoadDoorDeviceListFromOldStorage()
        {
            string content = "";
            try
            {
                if (Application.Current.Properties.ContainsKey("BrilerixDeviceList"))
                {
                    content = Application.Current.Properties["BrilerixDeviceList"].ToString();
                }

                if (!string.IsNullOrWhiteSpace(content))
                {
                    System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(List<BrilerixDoorDevice>));
                    using (System.IO.StringReader doorDeviceReader = new System.IO.StringReader(content))
                    {
                        return (List<BrilerixDoorDevice>)reader.Deserialize(doorDeviceReader);
                    }
                }
            }
            catch (Exception ex) { Crashes.TrackError(ex); }
            return null;
        }
        /// <summary>
        /// Returns a fixed XML document in the ArrayOfBrilerixDoorDevice layout, the same layout
        /// the XmlSerializer paths above read as List&lt;BrilerixDoorDevice&gt;.
        /// </summary>
        private string FillKnavs()
        {
            string all = @"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfBrilerixDoorDevice xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <BrilerixDoorDevice>
    <emaReader>
      <Average>-100</Average>
    </emaReader>
    <Name>DEMOONE</Name>
    <SSID>iN00DEMOONE</SSID>
    <Password>PASSWORD_PLACEHOLDER</Password>
    <CommunicationType>BLE</CommunicationType>
    <DeviceUuid>00000000-0000-0000-0000-000000000001</DeviceUuid>
    <AdminAccess>true</AdminAccess>
    <BluetoothAlwaysOn>true</BluetoothAlwaysOn>
    <DemoMode>false</DemoMode>
    <DoorOpenPermission>true</DoorOpenPermission>
    <DoorOpenMode>Manual</DoorOpenMode>
    <Latitude>0</Latitude>
    <Longitude>0</Longitude>
    <RssiTouch>-100</RssiTouch>
    <RssiRazlika>-100</RssiRazlika>
    <RssiTouchoriginal>-100</RssiTouchoriginal>
    <GeofenceSensibility>0</GeofenceSensibility>
  </BrilerixDoorDevice>
  
  <BrilerixDoorDevice>
    <emaReader>
      <Average>-100</Average>
    </emaReader>
    <Name>TERASA</Name>
    <SSID>iN00TERASA</SSID>
    <Password>PASSWORD_PLACEHOLDER</Password>
    <CommunicationType>BLE</CommunicationType>
    <DeviceUuid>00000000-0000-0000-0000-000000000002</DeviceUuid>
    <AdminAccess>true</AdminAccess>
    <BluetoothAlwaysOn>true</BluetoothAlwaysOn>
    <DemoMode>false</DemoMode>
    <DoorOpenPermission>true</DoorOpenPermission>
    <DoorOpenMode>Manual</DoorOpenMode>
    <Latitude>0</Latitude>
    <Longitude>0</Longitude>
    <RssiTouch>-100</RssiTouch>
    <RssiRazlika>-100</RssiRazlika>
    <RssiTouchoriginal>-100</RssiTouchoriginal>
    <GeofenceSensibility>0</GeofenceSensibility>
  </BrilerixDoorDevice>
  
  <BrilerixDoorDevice>
    <emaReader>
      <Average>-100</Average>
    </emaReader>
    <Name>BHGVH</Name>
    <SSID>iN00BHGVH</SSID>
    <Password>PASSWORD_PLACEHOLDER</Password>
    <CommunicationType>BLE</CommunicationType>
    <DeviceUuid>00000000-0000-0000-0000-000000000003</DeviceUuid>
    <AdminAccess>true</AdminAccess>
    <BluetoothAlwaysOn>false</BluetoothAlwaysOn>
    <DemoMode>false</DemoMode>
    <DoorOpenPermission>false</DoorOpenPermission>
    <DoorOpenMode>Manual</DoorOpenMode>
    <Latitude>0</Latitude>
    <Longitude>0</Longitude>
    <RssiTouch>-100</RssiTouch>
    <RssiRazlika>-100</RssiRazlika>
    <RssiTouchoriginal>-100</RssiTouchoriginal>
    <GeofenceSensibility>0</GeofenceSensibility>
  </BrilerixDoorDevice>
</ArrayOfBrilerixDoorDevice>";
            return all;
        }

        /// <summary>
        /// Writes the current list as JSON under the preference key that LoadDoorDeviceListLocal
        /// reads first. The method is async void and never awaits, so all of its work runs before
        /// it returns to the caller. It does not update the XML entry in
        /// Application.Current.Properties.
        /// </summary>
        public async void SaveDoorDeviceListLocal()
        {
            DataSync = true;
            try
            {
                // Serializes a ToList snapshot, so changes made during serialization do not affect
                // the saved data.
                string data = JsonConvert.SerializeObject(BrilerixDoorDeviceList.ToList());
                Preferences.Set("BrilerixDeviceList", data);
            }
            catch (Exception e)
            {
                // A failed save is only reported, and nothing is shown to the user.
                Crashes.TrackError(e);
            }
            finally
            {
                DataSync = false;
            }
        }
    }
}
