/*
 * Event data: the TCP client that disconnected, or received bytes with an accompanying object.
 */
using System;

namespace MineRia.Net
{
    public class DisconnectedEventArgs : EventArgs
    {
        public BLTcpClient Client { get; set; }
    }
    public class DataAvailableEventArgs : EventArgs
    {
        public byte[] Data { get; set; }
        public Object Object { get; set; }
    }
}
