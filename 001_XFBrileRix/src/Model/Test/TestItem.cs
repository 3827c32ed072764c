/*
 * Describes one device self-test entry for a bound list: its kind, description, enabled flag, last
 * result and whether user interaction is needed. The result and the interaction flag are turned
 * into image resource names. Their setters also raise change notifications for those derived image
 * properties, so bound icons refresh even though the image properties have no setters of their
 * own.
 */
using System;

namespace XF_BrileRix.Model.Test
{
    public class TestItem: BaseViewModel
    {
        /// <summary>
        /// Values are pinned and NotTested is 0, so a fresh item, whose enum field defaults to 0,
        /// counts as not tested.
        /// </summary>
        public enum TestState
        {
            NotTested=0,
            Running=1,
            OK=2,
            Error=3,
            Warning=4
        }
        private string _desc;
        private TestState _lastTestState;
        private bool _requiresInteraction;
        /// <summary>
        /// Starts true, so new items are enabled unless switched off.
        /// </summary>
        private bool _enabled = true;
        public enum TestType {
            GetSystemSettings,
            SetSystemSettings,
            SetClock,
            AddNewUser
        }

        public TestType Type { get; set; }
        public bool Enabled 
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
            }
        }
        public string Desc 
        { 
            get => _desc; 
            set { 
                _desc = value; 
                OnPropertyChanged("Desc"); 
            } 
        }
        public TestState LastTestState 
        { 
            get => _lastTestState; 
            set
            {
                _lastTestState = value;
                OnPropertyChanged("LastTestState");
                // StatusImage has no setter and reads LastTestState, so its notification must be
                // raised here.
                OnPropertyChanged("StatusImage");
            }
        }
        public bool RequiresInteraction 
        { 
            get => _requiresInteraction; 
            set 
            {
                _requiresInteraction = value;
                OnPropertyChanged("RequiresInteraction");
                // InteractionImage is computed from this flag, so it is notified too.
                OnPropertyChanged("InteractionImage");
                OnPropertyChanged("StatusImage");
            }
        }
        public string StatusImage
        {
            get
            {
                // Example: Error gives "cancel"; a value outside the five members, such as
                // (TestState)7, falls to default and shows the same icon as NotTested.
                switch (LastTestState)
                {
                    case TestState.Running: return "motion";
                    case TestState.OK: return "chat_message_delivered";
                    case TestState.Error: return "cancel";
                    case TestState.Warning: return "chat_error";
                    case TestState.NotTested: return "device_test";
                    default: return "device_test";
                }
            }
        }
        public string InteractionImage
        {
            get
            {
                if (_requiresInteraction) return "finger_small";
                else return null;
            }
        }
        public TestItem()
        {
        }
    }
}
