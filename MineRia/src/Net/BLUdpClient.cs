/*
 * Implements the BLClient operations over UDP by wrapping a UDPClientImpl. The timeout setters
 * store values in the base class and mirror them into the inner client, and each new inner client
 * gets the stored timeouts. Connect resolves the host, replaces the inner client and connects it.
 * Send sends one datagram only while connected. Failures show up in LastError and a false return
 * rather than as exceptions.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace MineRia.Net
{
    public class BLUdpClient : BLClient
    {
        private UDPClientImpl udpClient;
        private IPEndPoint endpoint;
        private Object receiveLock = new Object();

        #region initialization and disposal

        public BLUdpClient()
            : base()
        {
            udpClient = new UDPClientImpl();
            udpClient.SendTimeout = SendTimeout;
            udpClient.ReceiveTimeout = ReceiveTimeout;
        }
        public BLUdpClient(String hostName, int port) : base(hostName, port)
        {
            udpClient = new UDPClientImpl(Host, Port);
            udpClient.SendTimeout = SendTimeout;
            udpClient.ReceiveTimeout = ReceiveTimeout;
        }
        /// <summary>
        /// Can run more than once, because the inner client is set to null after closing. The
        /// finalizer calls it too.
        /// </summary>
        public override void Dispose()
        {
            if (udpClient != null)
            {
                udpClient.Close();
                udpClient = null;
            }
        }
        ~BLUdpClient()
        {
            Dispose();
        }

        #endregion

        #region basic properties

        public override int SendTimeout
        {
            get { return base.SendTimeout; }
            set
            {
                base.SendTimeout = value;
                if (udpClient != null)
                {
                    udpClient.SendTimeout = value;
                }
            }
        }
        public override int ReceiveTimeout
        {
            get { return base.ReceiveTimeout; }
            set
            {
                base.ReceiveTimeout = value;
                if (udpClient != null)
                {
                    udpClient.ReceiveTimeout = value;
                }
            }
        }
        public override Boolean IsConnected
        {
            // False after Disconnect or Dispose, since both set the inner client to null.
            get { return ((udpClient != null) && (udpClient.Connected)); }
        }

        public override void Flush()
        {
            // no receive buffer to flush
        }

        #endregion

        #region connect and disconnect

        /// <summary>
        /// Closes and drops the socket; Connect makes a new one.
        /// </summary>
        public override void Disconnect(Boolean notify = true)
        {
            // Close errors are kept in LastError, and the inner client is dropped either way, so
            // IsConnected becomes false.
            if (udpClient != null)
            {
                Flush();

                try
                {
                    if (udpClient != null)
                    {
                        udpClient.Close();
                    }
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                }

                udpClient = null;
            }
        }
        public override Boolean Connect(String hostName, int port)
        {
            LastError = "";

            // Connect closes any earlier client and replaces it with a new one that has the
            // timeouts, so a client also connects again after Disconnect.
            try
            {
                IPAddress ipAddress;
                // A numeric IP address is used as is. Any other name goes through DNS, and the
                // first address returned is taken.
                if (!IPAddress.TryParse(hostName, out ipAddress))
                {
                    IPHostEntry host = Dns.GetHostEntry(hostName);
                    if (host != null)
                    {
                        ipAddress = host.AddressList[0];
                    }
                }
                if (ipAddress != null)
                {
                    endpoint = new IPEndPoint(ipAddress, port);
                }

                Disconnect(false);
                udpClient = new UDPClientImpl();
                udpClient.SendTimeout = SendTimeout;
                udpClient.ReceiveTimeout = ReceiveTimeout;
                udpClient.Connect(endpoint);

                if (udpClient.Connected)
                {
                    // Host and Port change only after a successful connect, so a failed attempt
                    // leaves the earlier values.
                    Host = hostName;
                    Port = port;

                    return (true);
                }
            }
            catch (Exception ex)
            {
                // DNS or socket failures land here and return false, with the message in
                // LastError.
                LastError = "Connect failed - " + ex.Message;
                return (false);
            }

            return (false);
        }

        #endregion

        #region write and read

        public override Boolean Send(byte[] data)
        {
            try
            {
                LastError = "";

                if (IsConnected)
                {
                    // One call sends the whole array as one datagram, and true requires every byte
                    // to be reported sent. When not connected it returns false with LastError left
                    // empty. A null array throws inside and is reported through LastError.
                    int bytes = udpClient.Send(data, data.Length);
                    if (bytes == data.Length)
                    {
                        return (true);
                    }
                }
            }
            catch(Exception ex)
            {
                LastError = "Send failed - " + ex.Message;
            }

            return (false);
        }
        #endregion
    }
}
