/*
 * Wraps a TcpClient as a BLClient. Connect resolves the host, connects, and when a Username is set
 * wraps the socket in an SslStream and sends USER and PASS lines before returning. A background
 * thread polls the socket every sleepInterval milliseconds and raises DataAvailable with each
 * chunk of bytes read, or with each deserialized object when ReceiveBinaryDataObjects is set. That
 * thread starts when the TcpClient is created or handed in. Send, Flush and SerializeToStream
 * write through GetStream, which prefers the SslStream over the raw network stream. Connect and
 * the reader share receiveLock, and abortEvent tells the reader to stop; a reader that ends closes
 * and clears Client, so the next Connect builds a new one.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace MineRia.Net
{
    public class BLTcpClient : BLClient
    {
        /// <summary>
        /// Raised on the read thread while receiveLock is held, so a handler that blocks holds up
        /// all further reading.
        /// </summary>
        public event EventHandler<DataAvailableEventArgs> DataAvailable;
        /// <summary>
        /// Raised by Disconnect on the calling thread, or by the read thread when the peer closes
        /// the connection or a read throws; ReadDataStream checks abortEvent to tell these apart.
        /// </summary>
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        /// <summary>
        /// When true, the reader expects BinaryFormatter graphs such as SerializeToStream writes,
        /// and hands out whole objects instead of raw bytes.
        /// </summary>
        public bool ReceiveBinaryDataObjects { get; set; }

        private Thread readThread;
        /// <summary>
        /// Set to ask the read loop to stop; the loop's WaitOne is also its pause, so once the
        /// event is set the loop ends without waiting out the interval.
        /// </summary>
        private ManualResetEvent abortEvent;
        /// <summary>
        /// Non-null only after a login with a Username; GetStream then returns it instead of the
        /// raw socket stream.
        /// </summary>
        private SslStream sslStream;
        /// <summary>
        /// Held by each read-loop pass and by the TLS login in Connect, so the two never read from
        /// the socket at the same time.
        /// </summary>
        private object receiveLock = new object();
        /// <summary>
        /// Reused for every raw read, so a single DataAvailable event carries at most 2048 bytes.
        /// </summary>
        private byte[] buffer = new byte[2048];
        /// <summary>
        /// Pause in milliseconds between read-loop passes.
        /// </summary>
        private int sleepInterval = 20;

        public BLTcpClient()
        {
            ReceiveBinaryDataObjects = false;
        }

        public BLTcpClient(string hostName, int port) : base(hostName, port)
        {
            ReceiveBinaryDataObjects = false;
        }

        /// <summary>
        /// Adopts a TcpClient that is already connected, such as one accepted by a listener. It
        /// pushes the current timeouts onto it, records the peer address as Host and starts reading
        /// at once; no TLS login happens on this path.
        /// </summary>
        public BLTcpClient(TcpClient client)
        {
            Client = client;

            Client.SendTimeout = SendTimeout;
            Client.ReceiveTimeout = ReceiveTimeout;

            Host = RemoteEndPoint;
            ReceiveBinaryDataObjects = false;

            StartReadThread();
        }

        /// <summary>
        /// Called by Connect only when Client is null. The read thread starts before the socket
        /// connects, and until then each loop pass finds Connected false and only sleeps.
        /// </summary>
        void CreateNewClient()
        {
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.CreateNewClient", "Function called.");

            Client = new TcpClient();
            Client.SendTimeout = SendTimeout;
            Client.ReceiveTimeout = ReceiveTimeout;
            // Disables Nagle's algorithm so small writes go out without being held back to
            // coalesce; adopted clients keep their own setting.
            Client.NoDelay = true;

            StartReadThread();
        }

        /// <summary>
        /// Disconnect stops the reader only while the socket is connected, so StopReadThread is
        /// called again to end a reader left on an unconnected client.
        /// </summary>
        public override void Dispose()
        {
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Dispose", "Function called.");

            Disconnect(true);
            StopReadThread();
        }

        ~BLTcpClient()
        {
            Dispose();
        }

        /// <summary>
        /// Any earlier reader is stopped first, so readThread and abortEvent always belong to the
        /// one running thread.
        /// </summary>
        void StartReadThread()
        {
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.StartReadThread", "Function called.");

            StopReadThread();
            abortEvent = new ManualResetEvent(false);
            readThread = new Thread(ReadDataStream);
            // A background thread does not keep the process alive at exit.
            readThread.IsBackground = true;
            readThread.Start();
        }

        /// <summary>
        /// Signals the reader and, from any other thread, waits for it to end before clearing
        /// readThread and abortEvent. Called on the reader itself, for example from a DataAvailable
        /// handler, it only sets the event, because the thread cannot join itself; the reader's
        /// finally block then does the cleanup.
        /// </summary>
        void StopReadThread()
        {
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.StopReadThread", "Function called.");

            if (readThread != null)
            {
                abortEvent.Set();
                if (readThread == Thread.CurrentThread)
                {
                    return;
                }
                readThread.Join();
                
                // Needed for a reader whose finally block found Client null and so skipped its own
                // OnReadCompletion.
                OnReadCompletion();
            }
        }

        void OnReadCompletion()
        {
            readThread = null;

            if (abortEvent != null)
            {
                abortEvent.Close();
                abortEvent = null;
            }
        }

        /// <summary>
        /// The base keeps the value so that a client made later by CreateNewClient receives it, and
        /// a live client is updated at once.
        /// </summary>
        public override int SendTimeout
        {
            get { return base.SendTimeout; }
            set
            {
                base.SendTimeout = value;

                if (Client != null)
                {
                    Client.SendTimeout = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as SendTimeout.
        /// </summary>
        public override int ReceiveTimeout
        {
            get { return base.ReceiveTimeout; }
            set
            {
                base.ReceiveTimeout = value;

                if (Client != null)
                {
                    Client.ReceiveTimeout = value;
                }
            }
        }

        /// <summary>
        /// Turns false once the read thread has closed and cleared Client after the peer hung up.
        /// </summary>
        public override bool IsConnected
        {
            get { return Client != null ? Client.Connected : false; }
        }

        /// <summary>
        /// Errors go to LastError rather than being thrown, and nothing happens when there is no
        /// client.
        /// </summary>
        public override void Flush()
        {
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Flush", "Function called.");

            if (Client != null)
            {
                try
                {
                    GetStream().Flush();
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                }
            }
        }

        /// <summary>
        /// Setting abortEvent through StopReadThread makes the reader close the socket, set Client
        /// to null and skip its own Disconnected event, so the event is raised here instead. Called
        /// on the read thread, StopReadThread returns without clearing readThread, so the check
        /// below fails and no Disconnected is raised from either place. Nothing happens unless the
        /// socket is connected, and a notify of false suppresses the event.
        /// </summary>
        public override void Disconnect(bool notify = true)
        {
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Disconnect", "Function called.");

            try
            {
                if (Client != null && Client.Connected)
                {
                    ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Disconnect", "Disconnecting from server.");
                    
                    StopReadThread();
                    
                    if (notify && Disconnected != null && readThread != Thread.CurrentThread)
                    {
                        ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Disconnect", "Notifying client!");   
                        Disconnected(this, new DisconnectedEventArgs() { Client = this });
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                ErrorLog.Log("BLTcpClient.Disconnect", ex);
            }
        }

        /// <summary>
        /// Returns the first IPv4 address of the name as text, or the name unchanged when the
        /// lookup finds none; for example, a name with only IPv6 addresses comes back as given.
        /// Lookup exceptions are not caught here.
        /// </summary>
        public static string ResolveHost(string hostName)
        {
            string result = hostName;

            IPHostEntry hostEntry = Dns.GetHostEntry(hostName);
            if (hostEntry != null)
            {
                IPAddress address = hostEntry.AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);

                if (address != null)
                {
                    result = address.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the socket ends up connected and, with a Username, the login
        /// exchange completes without throwing. Any exception becomes LastError with a "Connect
        /// failed" prefix and a false result.
        /// </summary>
        public override bool Connect(string hostName, int port)
        {
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.Connect", "Function called.");
            LastError = "";

            if (Client == null)
            {
                CreateNewClient();
            }

            if (Client != null)
            {
                try
                {
                    IPAddress ipAddress;
                    // An address literal is used as it is; otherwise the first IPv4 address from
                    // DNS is taken and IPv6 results are skipped.
                    if (!IPAddress.TryParse(hostName, out ipAddress))
                    {
                        IPAddress[] hostIP = Dns.GetHostAddresses(hostName);
                        if (hostIP != null)
                        {
                            foreach (var ip in hostIP)
                            {
                                if (ip.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    ipAddress = ip;
                                    break;
                                }
                            }
                        }
                    }

                    // With no usable address no connect is attempted, so Connected stays false and
                    // Connect returns false with LastError still empty.
                    if (ipAddress != null)
                    {
                        IPEndPoint ipLocalEndPoint = new IPEndPoint(ipAddress, port);
                        Client.Connect(ipLocalEndPoint);
                    }

                    if (Client.Connected)
                    {
                        // Without credentials, any SslStream from an earlier login is dropped so
                        // that GetStream falls back to the plain socket stream.
                        if (string.IsNullOrEmpty(Username))
                        {
                            if (sslStream != null)
                            {
                                sslStream.Dispose();
                                sslStream = null;
                            }
                        }
                        else
                        {
                            // Holding receiveLock keeps the read loop from taking the server's
                            // greeting and replies during this exchange.
                            lock (receiveLock)
                            {
                                sslStream = new SslStream(Client.GetStream());

                                string ipStr = ipAddress.ToString();
                                // The address text, not hostName, is the name passed for server
                                // authentication.
                                sslStream.AuthenticateAsClient(ipStr);

                                byte[] byData = new byte[2048];
                                // The order is greeting, USER line, reply, PASS line, reply; each
                                // Read blocks until the server sends something, up to 2048 bytes,
                                // before the next line goes out.
                                sslStream.Read(byData, 0, byData.Length);
                                sslStream.Write(Encoding.ASCII.GetBytes(string.Format("USER {0}\r\n", this.Username)));

                                sslStream.Read(byData, 0, byData.Length);
                                sslStream.Write(Encoding.ASCII.GetBytes(string.Format("PASS {0}\r\n", this.Password)));

                                sslStream.Read(byData, 0, byData.Length);
                            }
                        }

                        // Host keeps the name as given, not the resolved address.
                        this.Host = hostName;
                        this.Port = port;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LastError = "Connect failed - " + ex.Message;
                    return false;
                }
            }

            return false;
        }

        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Writes the whole array through GetStream, so over TLS after a login. When not connected
        /// it returns false and leaves LastError empty; when the write throws it returns false with
        /// the error message.
        /// </summary>
        public override bool Send(byte[] data)
        {
            try
            {
                LastError = "";

                if (IsConnected)
                {
                    GetStream().Write(data, 0, data.Length);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LastError = "Send failed - " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Encodes the text with the given encoding and sends the bytes in one write.
        /// </summary>
        public bool Send(string data, Encoding encoding)
        {
            return Send(encoding.GetBytes(data));
        }

        /// <summary>
        /// Writes one BinaryFormatter graph to the stream, which a peer with
        /// ReceiveBinaryDataObjects set reads back as one DataAvailable object.
        /// </summary>
        public bool SerializeToStream(object data)
        {
            try
            {
                LastError = "";

                if (IsConnected)
                {
                    BinaryFormatter ser = new BinaryFormatter();
                    if (ser != null)
                    {
                        ser.Serialize(GetStream(), data);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = "Send failed - " + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Only the peer's IP address, without the port; empty when there is no socket or no IP
        /// endpoint.
        /// </summary>
        public string RemoteEndPoint
        {
            get
            {
                if (Client != null && Client.Client != null)
                {
                    var endPoint = Client.Client.RemoteEndPoint as IPEndPoint;
                    if (endPoint != null)
                    {
                        return endPoint.Address.ToString();
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Body of the read thread. Each pass, under receiveLock, first checks whether the peer has
        /// closed. Otherwise it reads once if data is waiting and a DataAvailable handler is
        /// attached; data arriving with no handler stays in the socket. Between passes it waits
        /// sleepInterval ms on abortEvent, and the loop ends once the event is set.
        /// </summary>
        void ReadDataStream()
        {
            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.ReadDataStream", "Function called.");

            try
            {
                do
                {
                    lock (receiveLock)
                    {
                        TcpClient client = Client;
                        // A socket that polls readable with nothing available means the peer has
                        // closed its end, which ends the loop as a remote disconnect.
                        if ((client != null && client.Connected) && client.Client.Poll(1, SelectMode.SelectRead) && client.Client.Available == 0)
                        {
                            // Connection was properly closed by Host
                            break;
                        }
                        else if ((client != null && (client.Connected && client.Client.Available > 0)))
                        {
                            Stream stream = GetStream();
                            if (DataAvailable != null)
                            {
                                if (ReceiveBinaryDataObjects)
                                {
                                    BinaryFormatter bf = new BinaryFormatter();
                                    if (bf != null)
                                    {
                                        // Deserialize blocks until a whole object has been read,
                                        // so one pass may consume data that arrived in several
                                        // pieces.
                                        object o = bf.Deserialize(stream);
                                        if (o != null)
                                        {
                                            DataAvailable(this, new DataAvailableEventArgs() { Object = o });
                                        }
                                    }
                                }
                                else
                                {
                                    // One read per pass: with 5000 bytes waiting this gives at
                                    // least three events, for example 2048, 2048 and 904 bytes,
                                    // with a pause of at least sleepInterval between them.
                                    int numBytesRead = stream.Read(buffer, 0, buffer.Length);
                                    if (numBytesRead > 0)
                                    {
                                        // A separate copy, because buffer is overwritten by the
                                        // next read.
                                        byte[] data = new byte[numBytesRead];
                                        Array.Copy(buffer, data, numBytesRead);

                                        DataAvailable(this, new DataAvailableEventArgs() { Data = data });
                                    }
                                }
                            }
                        }
                    }
                }
                while (!abortEvent.WaitOne(sleepInterval));
            }
            catch (Exception ex)
            {
                ErrorLog.Log("BLTcpClient.ReadDataStream", ex);
            }
            finally
            {
                // abortEvent is set only when Disconnect, Dispose or StartReadThread asked the
                // thread to stop. Otherwise the loop ended through a remote close or an exception,
                // and Disconnected is raised here.
                if (!abortEvent.WaitOne(0))
                {
                    if (Disconnected != null)
                    {
                        Disconnected(this, new DisconnectedEventArgs() { Client = this });
                    }
                }

                if (Client != null)
                {
                    try
                    {
                        NetworkStream clientStream = Client.GetStream();
                        if (clientStream != null)
                        {
                            clientStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while closing the stream are dropped so that Client is still
                        // closed and cleared.
                        string tmp = ex.Message;
                    }

                    Client.Close();
                    // Clearing Client makes IsConnected false and makes the next Connect create a
                    // new TcpClient and reader.
                    Client = null;

                    OnReadCompletion();
                }
            }

            ErrorLog.Log(ErrorLogType.eDebug, "BLTcpClient.ReadDataStream", "Function complete.");
        }

        public TcpClient Client { get; private set; }

        /// <summary>
        /// Returns null when there is no client, which is why Send and SerializeToStream check
        /// IsConnected first.
        /// </summary>
        public Stream GetStream()
        {
            if (sslStream != null)
            {
                return sslStream;
            }

            if (Client != null)
            {
                return Client.GetStream();
            }

            return null;
        }
    }
}
