/*
 * Runs a TCP server that accepts clients on a background thread, wraps each one in a BLTcpClient,
 * and sends them strings, byte arrays or serialized objects. Start launches the Listen thread and
 * waits for it to signal that the listener is up or has failed. Each accepted client goes into a
 * shared connections list, guarded by locking that list, and is removed again when it raises
 * Disconnected. Client data is forwarded through the server's DataAvailable event. Stop
 * disconnects the listed clients, signals abortEvent and joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;

namespace MineRia.Net
{
    public class BLTcpServer : IDisposable
    {
        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<DataAvailableEventArgs> DataAvailable;

        public bool IsRunning { get; private set; }
        
        public int Port { get; private set; }

        /// <summary>
        /// When true, byte payloads are written as they are; when false, each payload is preceded
        /// by Header and an 8-byte length.
        /// </summary>
        public bool SendRawData { get; set; }
        /// <summary>
        /// Copied into each client when it connects, so a later change affects only clients
        /// accepted afterwards.
        /// </summary>
        public bool ReceiveBinaryDataObjects { get; set; }

        public byte[] Header { get; set; }

        Thread mthrServer = null;
        private List<BLTcpClient> connections = new List<BLTcpClient>();
        System.Threading.EventWaitHandle abortEvent;
        /// <summary>
        /// Set by Listen either once the listener has started or when it throws, so Start is never
        /// left waiting for the full timeout on an early failure.
        /// </summary>
        private ManualResetEvent hListenStarted = new ManualResetEvent(false);

        /// <summary>
        /// A port of 0 lets the operating system pick one; Listen then writes the actual port back
        /// into Port.
        /// </summary>
        public BLTcpServer(int port = 0)
        {
            Port = port;
            this.Header = Encoding.UTF8.GetBytes("<SelveTra>");
            this.SendRawData = true;
            this.ReceiveBinaryDataObjects = false;
        }

        /// <summary>
        /// The finalizer only calls Dispose, which runs Stop.
        /// </summary>
        ~BLTcpServer()
        {
            Dispose();
        }

        public void Dispose()
        {
            Stop();
        }

        public bool Start(int? port = null)
        {
            // Any running listener and its clients are torn down first, so mthrServer is normally
            // null below and a fresh thread is started.
            Stop();

            if (port != null)
            {
                Port = port.Value;
            }

            if (mthrServer == null)
            {
                hListenStarted.Reset();

                abortEvent = new ManualResetEvent(false);
                mthrServer = new Thread(Listen);
                mthrServer.IsBackground = true;
                mthrServer.Start();

                // Returning IsRunning afterwards tells a started listener (true) apart from a
                // thread that signalled after an exception (false).
                if (!hListenStarted.WaitOne(5000))
                {
                    ErrorLog.Log(ErrorLogType.eError, "Could not start listening thread!");
                    return false;
                }

                return IsRunning;
            }

            return true;
        }

        public bool Stop()
        {
            List<BLTcpClient> clients;
            lock (connections)
            {
                // A copy is taken under the lock and Disconnect runs outside it, because the
                // Disconnected handler added in ConnectClient also locks connections.
                clients = connections.ToList();
                connections.Clear();
            }

            foreach (var c in clients.Where(x => x.IsConnected))
            {
                c.Disconnect(false);
            }

            if (mthrServer == null)
            {
                return false;
            }
            
            Thread listenThread = mthrServer;
            abortEvent.Set();
            // The listen loop checks abortEvent every 20 ms, so Join waits at most about one poll
            // interval plus any accept already in progress.
            listenThread.Join();

            CleanupThread();

            return true;
        }

        /// <summary>
        /// Runs both at the end of Listen and after the join in Stop, and resets mthrServer so that
        /// Start will create a new thread.
        /// </summary>
        void CleanupThread()
        {
            mthrServer = null;
            if (abortEvent != null)
            {
                abortEvent.Close();
                abortEvent = null;
            }
        }

        private List<BLTcpClient> GetConnections()
        {
            lock (connections)
            {
                return connections.ToList();
            }
        }

        public bool SendAll(string data, Encoding encoding)
        {
            bool result = true;

            foreach (var c in GetConnections())
            {
                // Every client is attempted even after a failure; the result is false if any
                // single send failed.
                result = !Send(c, data, encoding) ? false : result;
            }

            return result;
        }

        public bool SendAll(byte[] data, int offset = 0, int length = -1)
        {
            bool result = true;

            foreach (var c in GetConnections())
            {
                result = !Send(c, data, offset, length) ? false : result;
            }

            return result;
        }

        public bool SendAll(object data)
        {
            bool result = true;

            foreach (var c in GetConnections())
            {
                result = !Send(c, data) ? false : result;
            }

            return result;
        }

        public bool Send(BLTcpClient tcpClient, string data, Encoding encoding)
        {
            return tcpClient != null ? Send(tcpClient.Client, data, encoding) : false;
        }

        public bool Send(TcpClient tcpClient, string data, Encoding encoding)
        {
            // The string is encoded and then sent through the byte overload, so SendRawData
            // framing applies to it as well.
            return Send(tcpClient, encoding.GetBytes(data));
        }

        public bool Send(BLTcpClient tcpClient, byte[] data, int offset = 0, int length = -1)
        {
            return tcpClient != null ? Send(tcpClient.Client, data, offset, length) : false;
        }

        public bool Send(BLTcpClient tcpClient, object data)
        {
            return tcpClient != null ? Send(tcpClient.Client, data) : false;
        }

        public bool Send(TcpClient tcpClient, byte[] data, int offset = 0, int length = -1)
        {
            bool result = false;

            if (tcpClient != null && tcpClient.Connected)
            {
                try
                {
                    var clientStream = tcpClient.GetStream();
                    if (clientStream != null && clientStream.CanWrite)
                    {
                        // A negative length means "to the end of the array"; for example, 10 bytes
                        // with offset 2 and length -1 give a count of 8.
                        int count = length < 0 ? data.Length - offset : length;

                        if (!SendRawData)
                        {
                            if (Header != null && Header.Length > 0)
                            {
                                clientStream.Write(Header, 0, Header.Length);
                            }

                            // Write message length.
                            clientStream.Write(BitConverter.GetBytes((long)count), 0, 8);
                        }

                        // Write message
                        clientStream.Write(data, offset, count);
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log("BLTcpServer.Send", ex);
                }
            }

            return result;
        }

        public bool Send(TcpClient tcpClient, object data)
        {
            bool result = false;

            if (tcpClient != null && tcpClient.Connected)
            {
                try
                {
                    var clientStream = tcpClient.GetStream();
                    if (clientStream != null && clientStream.CanWrite)
                    {
                        // Objects are serialized straight onto the stream with no header or length
                        // prefix, whatever SendRawData is set to.
                        BinaryFormatter ser = new BinaryFormatter();
                        if (ser != null)
                        {
                            ser.Serialize(clientStream, data);
                            result = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Log("BLTcpServer.Send", ex);
                }
            }

            return result;
        }

        void Listen()
        {
            TcpListener listener = null;

            try
            {
                listener = new TcpListener(IPAddress.Any, this.Port);
                // NoDelay is set on the listening socket, which turns off Nagle batching for that
                // socket.
                listener.Server.NoDelay = true;
                listener.Start();
                // Reads back the bound port, which matters when Port was 0 and the system chose
                // it.
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                IsRunning = true;

                hListenStarted.Set();

                while (true)
                {
                    if (abortEvent.WaitOne(20))
                        break;

                    // Pending is polled so that AcceptTcpClient does not block, which lets the
                    // loop notice abortEvent.
                    if (listener.Pending())
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        ConnectClient(client);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Log("BLTcpServer.Listen", ex);
                hListenStarted.Set();
            }
            finally
            {
                // IsRunning is cleared and the listener stopped on every exit path, both after an
                // abort and after an error.
                IsRunning = false;

                if (listener != null)
                {
                    listener.Stop();
                }

                CleanupThread();
            }
        }

        BLTcpClient ConnectClient(TcpClient client)
        {
            BLTcpClient blClient = null;

            if (client != null)
            {
                blClient = new BLTcpClient(client);
                blClient.ReceiveBinaryDataObjects = this.ReceiveBinaryDataObjects;
                blClient.DataAvailable += HandleClientData;
                // The handler removes this client from the list and then raises the server's
                // Disconnected event for it.
                blClient.Disconnected += (s, e) =>
                {
                    ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Disconnected event called!");
                    lock (connections)
                    {
                        connections.Remove(blClient);
                    }
                    if (this.Disconnected != null)
                    {
                        this.Disconnected(this, new DisconnectedEventArgs() { Client = blClient });
                    }
                };

                lock (connections)
                {
                    connections.Add(blClient);
                }

                // Connected is raised on the listen thread, so a slow handler delays accepting the
                // next client.
                if (Connected != null)
                {
                    Connected(this, new ConnectedEventArgs() { Client = blClient });
                }
            }

            return blClient;
        }

        /// <summary>
        /// Passes on the original sender, which is the client object and not the server.
        /// </summary>
        private void HandleClientData(object sender, DataAvailableEventArgs e)
        {
            if (DataAvailable != null)
            {
                DataAvailable(sender, e);
            }
        }
    }

    public class ConnectedEventArgs : EventArgs
    {
        public BLTcpClient Client { get; set; }
    }
}
