using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using XF_BrileRix.Common;

namespace XF_BrileRix.Droid
{
    /// <summary>
    /// The socket to the reader on Android Q and later: opened on the requested Wi-Fi network
    /// (ConnectorNetworkCallbackAvailable), used by the connector's loop.
    /// </summary>
    public static class AsynchronousClientQ
    {
        public static Java.Net.Socket TcpClient { get; set; }
    }

    public partial class EvbevioWifiConnector
    {
        /// <summary>
        /// Sends a message to the reader over AsynchronousClientQ and waits until its reply starts to
        /// come in (the loop reads it out), as sendMessageToDevice does below Q.
        /// </summary>
        private async Task<bool> sendMessageToDeviceAsync(EvbevioProtokolMsg msgOut2Reader, int sendBufferMilliSec, int receiveTimeOutMilliSec, CancellationToken token)
        {
            var outputStream = AsynchronousClientQ.TcpClient.OutputStream;
            await outputStream.WriteAsync(msgOut2Reader.Request, token);
            await outputStream.FlushAsync(token);
            await Task.Delay(sendBufferMilliSec, token);
            var inputStream = (InputStreamInvoker)AsynchronousClientQ.TcpClient.InputStream;
            int waitStart = Environment.TickCount;
            while (Environment.TickCount < waitStart + receiveTimeOutMilliSec)
            {
                if (inputStream.BaseInputStream.Available() > 0)
                    return true;
                await Task.Delay(shortDelayMs, token);
            }
            return false;
        }
    }
}
