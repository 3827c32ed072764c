/*
 * Talks to a reader over a single TCP socket using the Begin/End asynchronous calls.
 * StartTcpClient connects and blocks for up to five seconds on ConnectDone. Receive then starts a
 * read loop whose callback wraps each chunk in an EvbevioProtokolMsg and publishes it through
 * MessagingCenter. Send resets SendDone and ReceiveDone so a caller can wait for its send and for
 * data that follows. Connection state is also written into DataController.ReaderConnection and
 * broadcast.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evbevio;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using XF_BrileRix.Common;

namespace XF_BrileRix
{
    public class StateObject
    {
        /// <summary>
        /// A single receive reads at most this many bytes, so longer data arrives over several
        /// reads.
        /// </summary>
        public const int BufferSize = 1024;

        public byte[] buffer = new byte[BufferSize];

        public Socket workSocket = null;

    }

    public class AsynchronousClient
    {
        // ManualResetEvent instances signal completion.
        private readonly ManualResetEvent ConnectDone = new ManualResetEvent(false);
        private readonly ManualResetEvent disConnectDone = new ManualResetEvent(false);

        public readonly ManualResetEvent SendDone = new ManualResetEvent(false);
        public readonly ManualResetEvent ReceiveDone = new ManualResetEvent(false);

        /// <summary>
        /// Collects the bytes of the current read; it is cleared on each Receive and after each
        /// published message.
        /// </summary>
        public List<byte> rcrvBytes = new List<byte>();

        public IReaderDataConnector DataConnector { get; set; }

        public Socket socket;

        /// <summary>
        /// True from the start of StartTcpClient until a connect succeeds or fails on the current
        /// socket. It stays true if the five-second wait runs out.
        /// </summary>
        public bool connectingInProgress;

        public AsynchronousClient(IReaderDataConnector dataConnector)
        {
            DataConnector = dataConnector;
            rcrvBytes = new List<byte>();
        }

        public void StartTcpClient()
        {
            const int timeoutms = 5000;
            try
            {
                connectingInProgress = true;

                // The reader's address is a setting (host:port), by default the reader's own 192.168.5.1:55555.
                IPEndPoint remoteEP = IPEndPoint.Parse(Environment.GetEnvironmentVariable("BRILERIX_READER_ADDRESS") ?? "192.168.5.1:55555");
                IPAddress ipAddress = remoteEP.Address;
                // Create a TCP/IP socket.  
                socket?.Close();
                // Any earlier socket is closed and replaced, so callbacks still pending for it
                // carry a socket other than the one this field now holds.
                socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Reset before BeginConnect so that a signal left over from an earlier attempt
                // cannot end this wait.
                ConnectDone.Reset();
                socket.BeginConnect(remoteEP, ConnectCallback, socket);

                // Returns true once ConnectCallback signals, whether the connect succeeded or
                // failed on this socket.
                if (ConnectDone.WaitOne(timeoutms))
                {
                    connectingInProgress = false;
                    var connected = socket.Connected;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                connectingInProgress = false;
            }
        }

        public void StopSocket()
        {
            // Does nothing when there is no socket or it is not connected.
            if (socket != null && socket.Connected)
            {
                // Blocks the calling thread for 500 ms before the disconnect starts.
                Thread.Sleep(500);
                socket.BeginDisconnect(false, DisconnectCallback, socket);
            }
        }

        private void DisconnectCallback(IAsyncResult ar)
        {
            var client = (Socket)ar.AsyncState;

            if (client == null) return;
            try
            {
                client.EndDisconnect(ar);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            // The socket is closed even when EndDisconnect throws, and disConnectDone is then
            // signalled.
            client.Close();
            disConnectDone.Set();
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                var client = (Socket)ar.AsyncState;

                if (client == null) return;

                client.EndConnect(ar);

                if (client.Connected)
                {
                    connectingInProgress = false;
                    // Signalling ends StartTcpClient's wait early. The global Wifi state is
                    // updated and broadcast afterwards, on this callback's thread.
                    ConnectDone.Set();

                    DataController.ReaderConnection.WifiConnectionState = WifiState.WifiConnected;

                    MessagingCenter.Send(DataController.ReaderConnection, MessageCenterMsgs.WifiConnectionState.ToString());
				}
                else
                {
                    connectingInProgress = true;
                }
            }
            catch (Exception ex)
            {
				Crashes.TrackError(ex);
                // A failure from a socket that StartTcpClient has since replaced is only reported.
                // It cannot clear the flag or end the newer attempt's wait.
                if (ar.AsyncState != socket) return;
                connectingInProgress = false;
                ConnectDone.Set();
            }
        }

        public void Receive(Socket client)
        {
            try
			{
                // Create the state object.
                StateObject state = new StateObject();
                state.workSocket = client;

                if (client == null) return;

                if (!client.Connected) return;

                // Bytes left over from an earlier read are dropped whenever a new receive loop
                // starts.
                rcrvBytes.Clear();

                try
                {
                    // Begin receiving the data from the remote device.
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, ReceiveCallback, state);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
        }

		private void ReceiveCallback(IAsyncResult ar)
		{

            try
			{
                StateObject state = (StateObject)ar.AsyncState;

                Socket client = (state != null) ? state.workSocket : null;

                if (client == null) return;

                if (!client.Connected) return;

                // Read data from the client socket. 
                int bytesRead = client.EndReceive(ar);

                // Each read that returns data is published at once as its own message, so data
                // split across reads reaches subscribers in pieces. The next BeginReceive is
                // started before ReceiveDone is set and the message is sent.
                if (bytesRead > 0)
                {
                    // There might be more data, so store the data received so far.
                    for (int i = 0; i < bytesRead; i++)
                    {
                        rcrvBytes.Add(state.buffer[i]);
                    }

					var protokollMessage = new EvbevioProtokolMsg();

                    protokollMessage.Response = rcrvBytes.ToArray();
                    rcrvBytes.Clear();

					client.BeginReceive(state.buffer, 0, 1024, 0, ReceiveCallback, state);
                    ReceiveDone.Set();
                    
                    MessagingCenter.Send(protokollMessage, MessageCenterMsgs.PacketResponse.ToString());
				}
                else
                {
                    // All the data has arrived; put it in response.
                    if (rcrvBytes.Count > 0)
                    {
                        // A read of zero bytes means the remote side closed the connection. Any
                        // bytes still held are published, and no further receive is started.
                        var protokollMessage = new EvbevioProtokolMsg();
                        protokollMessage.Response = rcrvBytes.ToArray();
                        rcrvBytes.Clear();
                        ReceiveDone.Set();

                        MessagingCenter.Send(protokollMessage, MessageCenterMsgs.PacketResponse.ToString());
                    }
                }
            }
            catch (SocketException E)
            {
                // Code 10050 is treated as the network subsystem being down: the Wifi state is set
                // to that and broadcast, and the error is reported. Every other socket error is
                // only reported.
                if (E.ErrorCode != 10050)
                {
                    Crashes.TrackError(E);
                }
                if (E.ErrorCode == 10050)
                {
                    DataController.ReaderConnection.WifiConnectionState = WifiState.WifiNetworkSubsystemIsDown;

                    MessagingCenter.Send(DataController.ReaderConnection, MessageCenterMsgs.WifiConnectionState.ToString());

                    Crashes.TrackError(E);

                }
            }
            catch (Exception ex)
            {
				Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns without sending when the socket is not connected.
        /// </summary>
        public void Send(Socket client, byte[] data)
        {
            // Begin sending the data to the remote device.
            if (client.Connected == false) return;
            // Both events are reset before sending, so a caller waiting on SendDone and then
            // ReceiveDone sees only signals raised after this call.
            SendDone.Reset();
            ReceiveDone.Reset();

            client.BeginSend(data, 0, data.Length, 0, SendCallback, client);

        }

		private void SendCallback(IAsyncResult ar)
        {

			try
			{
				// Retrieve the socket from the state object.
				Socket client = (Socket)ar.AsyncState;
                
                if (client == null) return;

                // Complete sending the data to the remote device.
                client.EndSend(ar);

                // Set only when EndSend succeeds; on an error the event stays reset and the error
                // is reported.
                SendDone.Set();

            }
            catch (SocketException socketEx)
            {
                Crashes.TrackError(socketEx);
            }
            catch (Exception ex)
			{
				Crashes.TrackError(ex);
			}
        }
    }
}
