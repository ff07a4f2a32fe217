/*
 * Flat as-run entry that carries display names next to ids: channel, client and program names,
 * start and end, program and record ids, a title, a nullable duration in seconds, and string
 * ReconKey and Status. The public constructor sets everything except ReconKey and Status, which
 * callers assign afterwards.
 */
using System;

namespace Flow.FlowCode
{
    public class AsRunItem
    {
        private string _channelName;
        private DateTime _startDate;
        private DateTime _endDate;
        private int _programID;
        private string _title;
        private string _clientName;
        /// <summary>
        /// The client code is exposed through the ClientId property as a string, unlike the int
        /// client ids on AsRun.
        /// </summary>
        private string _clientCode;
        private string _programName;
        private int _recID;
        /// <summary>
        /// Nullable and unsigned, so an item can carry no duration at all but never a negative one.
        /// </summary>
        private uint? _secs;

        /// <summary>
        /// Private, so code outside the class has to use the full constructor.
        /// </summary>
        private AsRunItem()
        {
        }

        public AsRunItem(string channelName, DateTime startDate, DateTime endDate, int programID, string title,
            string clientName, string clientCode, string programName, int recID, uint? durationSecs)
        {
            _channelName = channelName;
            _startDate = startDate;
            _endDate = endDate;
            _programID = programID;
            _title = title;
            _clientName = clientName;
            _clientCode = clientCode;
            _programName = programName;
            _recID = recID;
            _secs = durationSecs;
        }

        public string ChannelName
        {
            get { return _channelName; }
            set { _channelName = value; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public int ProgramID
        {
            get { return _programID; }
            set { _programID = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; }
        }

        /// <summary>
        /// Returns and sets the client code field; there is no separate client id field.
        /// </summary>
        public string ClientId
        {
            get { return _clientCode; }
            set { _clientCode = value; }
        }

        public string ProgramName
        {
            get { return _programName; }
            set { _programName = value; }
        }

        public int RecID
        {
            get { return _recID; }
            set { _recID = value; }
        }

        /// <summary>
        /// Backed by the value given as durationSecs.
        /// </summary>
        public uint? Duration
        {
            get { return _secs; }
            set { _secs = value; }
        }

        public string ReconKey { get; set; }

        public string Status { get; set; }
    }
}
