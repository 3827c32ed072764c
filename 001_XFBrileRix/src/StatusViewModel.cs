/*
 * Bindable status values: a status text and a level kept as a string, each raising a change when
 * set. It also holds a Bluetooth flag that notifies and a BLE flag that does not.
 */
using System;

using Xamarin.Forms;

namespace XF_BrileRix
{
    public class StatusViewModel : BaseViewModel
    {

        string _bleStatus = ">>>BLE brilerix<<<";
        public string status
        {
            get { return _bleStatus; }
            set
            {
                _bleStatus = value;
                // The name passed here must match the lower-case property name status exactly, or
                // bindings miss the update.
                OnPropertyChanged("status");
            }
        }
        /// <summary>
        /// Starts as the text "-1" until a level is assigned.
        /// </summary>
        private string _dbLevel = "-1";
        public string dbLevel
        {
            get { return _dbLevel; }
            set
            {
                _dbLevel = value;
                OnPropertyChanged("dbLevel");
            }
        }


        /// <summary>
        /// Set to the time this view model is created.
        /// </summary>
        private DateTime startD = DateTime.Now;
        /// <summary>
        /// A plain auto-property: changing it raises no notification, so bound views are not
        /// updated.
        /// </summary>
        public bool IsBLEEnabled { get; set; }

        private bool _bluetoothDevice;
        public bool BluetoothDevice
        {
            get { return _bluetoothDevice; }
            set
            {
                _bluetoothDevice = value;
                OnPropertyChanged("BluetoothDevice");
            }
        }


        public StatusViewModel()
        {
        }

   
    }
}
