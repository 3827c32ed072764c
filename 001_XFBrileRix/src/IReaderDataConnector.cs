/*
 * A link to a reader that the TCP client sends through (Android: EvbevioWifiConnector): the kind of
 * link, and the manager loop that keeps the phone joined to the reader's network until cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace XF_BrileRix
{
    public interface IReaderDataConnector
    {
        ReaderCommunicationType CommunicationType { get; }
        Task RunWIFIManagerAsync(CancellationToken token);
    }
}
