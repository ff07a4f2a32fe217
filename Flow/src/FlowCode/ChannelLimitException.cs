using System;
using System.Runtime.Serialization;

namespace Flow.FlowCode
{
    /// <summary>
    /// Thrown when adding or restoring a channel would pass the licensed channel limit.
    /// </summary>
    [Serializable]
    public class ChannelLimitException : Exception
    {
        public ChannelLimitException()
        {
        }

        public ChannelLimitException(string message)
            : base(message)
        {
        }

        protected ChannelLimitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
