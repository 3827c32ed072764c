/*
 * Parses raw bytes into an "prefix:payload" identifier when rawUriMsg is assigned, and all public
 * fields are derived from that assignment. For example, "urn:inoa:XYZ" gives prefiks "inoa",
 * payload "XYZ", IsValidiSmartUri true and PairNewDevice true.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Crashes;

namespace XF_BrileRix.Common
{
    public class jalvoVanUri
    {
        private byte[] _rawUriMsg;
        public byte[] rawUriMsg
        {
            get
            {
                 return _rawUriMsg;
            }
            set
            {
                _rawUriMsg = value;

                try
                {
                    // Reset first, so a failed or malformed parse leaves empty strings and false
                    // flags.
                    prefiks = "";
                    payload = "";
                    this.IsValidiSmartUri = false;
                    this.PairNewDevice = false;

                    string RawUri;
                    // A leading 0x13 byte is dropped before the bytes are decoded; an empty or
                    // null array throws here and is caught below.
                    if (value[0] == 0x13)
                    {
                        RawUri = Rutine.Byte2AsciiStr(value, 1, value.Length - 1);
                    }
                    else
                    {
                        RawUri = Rutine.Byte2AsciiStr(value, 0, value.Length);
                    }

                    // Replace removes every occurrence of "urn:", not only the leading one.
                    if (RawUri.StartsWith("urn:"))
                    {
                        RawUri = RawUri.Replace("urn:", "");
                    }

                    string[] split = RawUri.Split(Convert.ToChar(":"));

                    // Only exactly one colon is accepted; "a:b:c" leaves the result invalid.
                    if (split.Length == 2)
                    {
                        this.prefiks = split[0];
                        this.payload = split[1];

                        this.IsValidiSmartUri = this.uriPrefiks.Contains(this.prefiks);

                        if (this.IsValidiSmartUri)
                        {
                            // The second prefix in uriPrefiks marks a new device to pair.
                            this.PairNewDevice = this.prefiks == this.uriPrefiks[1];
                        }
                    }
                }
                catch (Exception e)
                {
                    this.IsValidiSmartUri = false;
                    Crashes.TrackError(e);
                }
            }
        }

       
        public bool IsValidiSmartUri { get; set; }
        public bool PairNewDevice { get; set; }


        private string[] uriPrefiks = new string[] {"inoo", "inoa"}; //Sticker new device "inoa"
        public string prefiks {get; set;} = "";

        public string payload { get; set; } = "";

        public jalvoVanUri()
        {
            
        }

    }

}
