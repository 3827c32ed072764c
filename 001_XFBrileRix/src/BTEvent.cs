/*
 * Pairs a Bluetooth state code with a list of door devices; DeviceList stays null unless assigned.
 */
using System.Collections.Generic;

namespace XF_BrileRix
{
    public class BTEvent
    {
        public Evbevio.BTState State { get; set; }

        public List<BrilerixDoorDevice> DeviceList { get; set; }
    }
}
