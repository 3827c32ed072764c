/*
 * Record of two free-form strings, Data1 and Data2, both null until set.
 */
namespace XF_BrileRix.Model.Debug
{
    public class BleDebugInfoRecord
    {
        public string Data1 { get; set;}
        public string Data2 { get; set; }
        public BleDebugInfoRecord()
        {

        }
    }
}
