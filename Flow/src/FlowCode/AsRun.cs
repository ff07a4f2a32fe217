/*
 * Holds one as-run record: an id and name kept by BaseObject, a start and end time, client,
 * channel and program ids, plus the free-text Reconkey and Status values. AsRunDAO.GetClips builds
 * each instance with the full constructor from one row of reports_asrun, then sets Reconkey and
 * Status separately because no constructor takes them.
 */
using System;
using Flow.Common;
using Flow.Data;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode
{
    /// <summary>
    /// Marked serializable, so serializers that honour this attribute will accept an AsRun.
    /// </summary>
    [Serializable]
    public class AsRun : BaseObject
    {

        /// <summary>
        /// Client and channel ids stay 0 unless the full constructor or a setter assigns them.
        /// </summary>
        private int _clientID = 0;
        private int _channelID = 0;
        private int _programID;

        /// <summary>
        /// Both times default to the moment of construction rather than DateTime.MinValue, so an
        /// AsRun made without the full constructor has a zero-length span at its creation time.
        /// </summary>
        private DateTime _start = DateTime.Now;
        private DateTime _end = DateTime.Now;

        /// <summary>
        /// Unspecified Constructor
        /// </summary>
        public AsRun()
        {

        }

        /// <summary>
        /// Partial Constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public AsRun(int id, string name)
            : base(id, name)
        {

        }

        /// <summary>
        /// Full Constructor <BR></BR>
        /// </summary>
        /// <param name="id"></param>
        /// <param name="start"></param>
        /// <param name="name"></param>
        /// <param name="end"></param>
        /// <param name="clientID"></param>
        /// <param name="channelID"></param>
        /// <param name="programID"></param>
        public AsRun(int id, DateTime start, string name, DateTime end, int clientID, int channelID, int programID)
            : base(id, name)
        {
            // Assigns through the properties; their setters only store the value, so this matches
            // writing the fields directly.
            this.Start = start;
            this.End = end;
            this.ClientID = clientID;
            this.ChannelID = channelID;
            this.ProgramID = programID;
        }

        /// <summary>
        /// No constructor sets this; GetClips fills it from the reconkey column after construction,
        /// as it does Status from status.
        /// </summary>
        public string Reconkey { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Airtime This is where the AsRun is planned to start.
        /// </summary>
        public DateTime Start
        {
            set
            {
                this._start = value;
            }
            get
            {
                return this._start;
            }
        }

        public DateTime End
        {
            set
            {
                this._end = value;
            }
            get
            {
                return this._end;
            }
        }
        public int ClientID
        {
            set
            {
                this._clientID = value;
            }
            get
            {
                return this._clientID;
            }
        }

        public int ChannelID
        {
            set
            {
                this._channelID = value;
            }
            get
            {
                return this._channelID;
            }
        }

        public int ProgramID
        {
            set
            {
                this._programID = value;
            }
            get
            {
                return this._programID;
            }
        }
    }
}
