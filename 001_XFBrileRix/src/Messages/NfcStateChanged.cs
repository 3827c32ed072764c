/*
 * Message carrying one NfcResult value, a type imported statically from Evbevio.
 */
using static XF_BrileRix.Evbevio;

namespace XF_BrileRix.Messages
{
    public class NfcStateChanged
    {
        public NfcResult NfcResultState { get; set; }
    }
}
