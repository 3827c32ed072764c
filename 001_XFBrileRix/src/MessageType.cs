/*
 * Direction of a protocol debug log entry (TcpLogEvent): a request sent, a response or broadcast
 * received, or a progress note written by the phone itself.
 */
namespace XF_BrileRix
{
    public enum MessageType
    {
        Request,
        Response,
        Broadcast,
        Progress
    }
}
