/*
 * The two MessagingCenter payloads of the reader protocol: EvbevioProtokolMsg carries raw frame
 * bytes (PacketRequest / ToReader with Request, PacketResponse / ReaderRx with Response), and
 * EvbevioProtokolMsgResponse carries a parsed reply (ResponsePacketParsed) with the SessionID that
 * matches it to its request.
 */
namespace XF_BrileRix.Common
{
    public class EvbevioProtokolMsg
    {
        public byte[] Request { get; set; }
        public byte[] Response { get; set; }

        /// <summary>True when the frame came from MQTT (the MQTT adapter does not send it back there).</summary>
        public bool Mqtt { get; set; }

        /// <summary>Set while the Wi-Fi connector still has to send the request.</summary>
        public bool active { get; set; }
    }

    public class EvbevioProtokolMsgResponse
    {
        public BrilerixResponseMessage parsedResponse { get; set; }
        public int SessionID { get; set; }
        public Evbevio.MSG_TYPE msgType { get; set; }
    }
}
