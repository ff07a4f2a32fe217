/*
 * Passes each constructor straight to UdpClient, and forwards the timeout properties to the
 * underlying Socket so that values set here apply to it at once.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace MineRia.Net
{
    /// <summary>
    /// UdpClient with the socket's timeouts and connected state exposed as properties.
    /// </summary>
    class UDPClientImpl : UdpClient
    {
        public UDPClientImpl() : base() { }
        public UDPClientImpl(String hostName, int port) : base(hostName, port) { }
        public UDPClientImpl(int localPort) : base(localPort) { }

        public int SendTimeout
        {
            get { return Client.SendTimeout; }
            set { Client.SendTimeout = value; }
        }
        public int ReceiveTimeout
        {
            get { return Client.ReceiveTimeout; }
            set { Client.ReceiveTimeout = value; }
        }
        /// <summary>
        /// False, rather than an exception, when the underlying socket is null.
        /// </summary>
        public Boolean Connected
        {
            get { return Client != null && Client.Connected; }
        }
    }
}
