namespace Flow.Controls
{
    /// <summary>
    /// Summary description for ChannelChangedEventArgs
    /// Represents the properties and data for a ChannelChanged event.
    /// </summary>
    public class ChannelChangedEventArgs
    {
        private int _channelId;
	    private string _channelName;

        /// <summary>
        /// Both values are stored as given; null names are not checked.
        /// </summary>
        public ChannelChangedEventArgs(int channelId, string channelName)
	    {
            _channelId = channelId;
            _channelName = channelName;
        }

        /// <summary>
        /// Settable after construction, so a handler can change the name seen by later handlers.
        /// </summary>
        public string ChannelName
        {
            get { return _channelName; }
            set { _channelName = value; }
        }

        public int ChannelId
        {
            get { return _channelId; }
            set { _channelId = value; }
        }
    }
}
