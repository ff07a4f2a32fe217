using System;
using System.Text;

namespace MineRia.Net
{
    public abstract class BLClient : IDisposable
    {
        #region Static Properties (4)

        /// <summary>
        /// Gets or sets the default packet receive buffer size (2048).
        /// </summary>
        public static int DefaultBufferSize { get; set; }

        /// <summary>
        /// Gets or sets the default encoding for string data (Unicode).
        /// </summary>
        public static Encoding DefaultEncoding { get; set; }

        /// <summary>
        /// Gets or sets the default receive timeout for socket operations (2000 ms).
        /// </summary>
        public static int DefaultReceiveTimeout { get; set; }

        /// <summary>
        /// Gets or sets the default send timeout for socket operations (2000 ms).
        /// </summary>
        public static int DefaultSendTimeout { get; set; }

        #endregion Static Properties

        #region Static Constructors (1)

        static BLClient()
        {
            DefaultSendTimeout = 2000;
            DefaultReceiveTimeout = 2000;
            DefaultEncoding = Encoding.Unicode;
            DefaultBufferSize = 2048;
        }

        #endregion Static Constructors

        #region Public Virtual Properties (8)

        public virtual int BufferSize { get; set; }

        public virtual string Host { get; protected set; }

        public virtual Encoding Encoding { get; set; }

        public virtual bool IsConnected { get; protected set; }

        public virtual string LastError { get; protected set; }

        public virtual int Port { get; protected set; }

        public virtual int ReceiveTimeout { get; set; }

        /// <summary>
        /// Read-write property. Gets or sets the send timeout for the current connection.
        /// </summary>
        public virtual int SendTimeout { get; set; }

        #endregion Public Virtual Properties

        #region Constructors (2)

        protected BLClient()
        {
            Encoding = DefaultEncoding;
            SendTimeout = DefaultSendTimeout;
            ReceiveTimeout = DefaultReceiveTimeout;
            BufferSize = DefaultBufferSize;
        }

        /// <summary>
        /// Initializes a new instance of the BLClient class.
        /// </summary>
        protected BLClient(string hostName, int port)
            : this()
        {
            Host = hostName;
            Port = port;
        }

        #endregion Constructors

        #region Public Abstract Methods (5)

        public abstract bool Connect(string hostName, int port);

        public abstract void Disconnect(bool notify = true);

        public abstract void Dispose();

        public abstract void Flush();

        public abstract bool Send(byte[] data);

        #endregion Public Abstract Methods

        #region Public Virtual Methods (1)

        /// <summary>
        /// Connects the current instance to the specified port using the local host IP address.
        /// </summary>
        public virtual bool Connect( int port)
        {
            return Connect("127.0.0.1", port);
        }
        #endregion Public Virtual Methods

    }
}
