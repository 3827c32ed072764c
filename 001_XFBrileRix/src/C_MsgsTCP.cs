/*
 * Abstract base for protocol messages. Each message carries a header, padding settings, flags and
 * an optional request time, and a subclass supplies its request bytes by overriding MsgRequest.
 * The type and data-mask helpers rebuild those bytes and pass them to Rutine and DataController,
 * so they only give meaningful results once MsgRequest is overridden; the base version returns
 * null.
 */
using System;
using XF_BrileRix.Common;

namespace XF_BrileRix
{
    public abstract class BrilerixTcpMessage
    {
        public bool PingMsg { get; set; } = false;

        public C_MsgsManager.C_MsgsHeader Header = new C_MsgsManager.C_MsgsHeader();
        public int data_padding_length { get; set; }
        public string data_padding { get; set; } = "";
        public bool active { get; set; } = false;

        public DateTime? RequestTime { get; set; } = null;

        public virtual byte[] MsgRequest() { return null; }

        /// <summary>
        /// Appends one "0" per unit of data_padding_length: 3 gives "000", and 0 or a negative
        /// length gives "".
        /// </summary>
        public string GetDataPadding()
        {
            string ret = "";

            for (int i = 0; i < data_padding_length; i++)
            {
                ret += "0";
            }
            return ret;
        }

        Evbevio.MSG_TYPE GetMessageType()
        {
            return Rutine.GetMessageType(MsgRequest());
        }


        public Evbevio.MSG_TYPE GetMessageType(byte[] msgContent)
        {
            return Rutine.GetMessageType(msgContent);
        }

        /// <summary>
        /// MsgRequest runs twice here, once to get the type and once for the bytes, so an override
        /// must return the same bytes on every call.
        /// </summary>
        public string GetDataMaskFromMsg()
        {
            return DataController.GetDataMaskFromMsg(GetMessageType(), MsgRequest());
        }
    }

    public abstract class BrilerixResponseMessage : BrilerixTcpMessage { }
}
