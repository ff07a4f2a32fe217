/*
 * Holds a channel's settings as a serializable object built on BaseObject: its address and port,
 * lower-third segment delay, online, collision and graphic-update flags, hub, and a time
 * adjustment. The adjustment is stored in two int fields. TimeAdjust converts those fields to and
 * from a nullable TimeSpan, and TimeAdjustString formats that value for display. ToString appends
 * all of these to the base text.
 */
using System;
using MySql.Data.MySqlClient;
using System.Text;

namespace Flow.FlowCode
{
    [Serializable]
    public class Channel : Common.BaseObject
    {
        /// <summary>
        /// Backing store for TimeAdjustHour. Together with adjustMin it is the only storage behind
        /// TimeAdjust, and both at zero means no adjustment.
        /// </summary>
        private int adjustHour;
        private int adjustMin;
        #region Constructors

        /// <summary>
        /// Leaves the IP empty, the port at 65101 and every flag false; callers fill in the rest
        /// through the properties.
        /// </summary>
        public Channel()
            : base()
        {
        }

        /// <summary>
        /// Create a channel class using only the id, name, ip address, and number of segment delay for lower 3rds scheduling. Other members can be changed through public members.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="ip"></param>
        /// <param name="lower3SegmentDelay"></param>
        /// <param name="online"></param>
        public Channel(int id, string name, string ip, int lower3SegmentDelay, bool online)
            : base(id, name)
        {
            // Only the address, delay and online flag come from the arguments; port, collision,
            // graphic-update and hub values keep their field defaults.
            this._ip = ip;
            this._lower3rdSegmentDelay = lower3SegmentDelay;
            this._online = online;
        }

        #endregion

        #region Instance Members

        private string _ip = String.Empty;
        public string IPAddress
        {
            get { return _ip; }
            set { _ip = value; }
        }

        /// <summary>
        /// Default port used unless a caller sets Port; neither constructor sets it.
        /// </summary>
        private int _port = 65101;
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        private int _lower3rdSegmentDelay;
        public int Lower3rdSegmentDelay
        {
            get { return _lower3rdSegmentDelay; }
            set { _lower3rdSegmentDelay = value; }
        }

        private bool _online;
        public bool Online
        {
            get { return _online; }
            set { _online = value; }
        }

        private bool _collision;
        public bool Collision
        {
            get { return _collision; }
            set { _collision = value; }
        }

        private bool _graphicUpdate;
        public bool GraphicUpdateAvailable
        {
            get { return _graphicUpdate; }
            set { _graphicUpdate = value; }
        }

        /// <summary>
        /// An hour and minute of zero both read back as null, so a zero adjustment and no
        /// adjustment are the same state. Seconds are never kept.
        /// </summary>
        public TimeSpan? TimeAdjust
        {
            get
            {
                if (this.TimeAdjustHour == 0 && this.TimeAdjustMinute == 0)
                {
                    return null;
                }
                else
                {
                    return new TimeSpan(this.TimeAdjustHour, this.TimeAdjustMinute, 0);
                }
            }
            set
            {
                // Only the hour and minute components are copied, so seconds and whole days are
                // dropped: a span of 1 day 2:30 stores 2 and 30. For a negative span both parts
                // come out negative, so -1:30 stores -1 and -30, and the getter rebuilds -1:30
                // from them.
                if (value != null)
                {
                    this.TimeAdjustHour = value.Value.Hours;
                    this.TimeAdjustMinute = value.Value.Minutes;
                }
                else
                {
                    this.TimeAdjustHour = 0;
                    this.TimeAdjustMinute = 0;
                }
            }
        }

        public string TimeAdjustString
        {
            get
            {
                TimeSpan? ta = this.TimeAdjust;
                if (ta != null)
                {
                    // Custom TimeSpan formats print no sign, so the sign is added as an escaped
                    // literal: -1:30 formats as "-1:30" and 0:45 as "+0:45".
                    string format = (ta.Value < TimeSpan.Zero ? @"\-" : @"\+") + @"h\:mm";
                    return ta.Value.ToString(format);
                }
                // Null when there is no adjustment; ToString then appends nothing after the "Time
                // Adjust=" label.
                return null;
            }
        }

        public int TimeAdjustHour
        {
            get
            {
                return this.adjustHour;
            }
            set
            {
                this.adjustHour = value;
            }
        }

        public int TimeAdjustMinute
        {
            get
            {
                return this.adjustMin;
            }
            set
            {
                this.adjustMin = value;
            }
        }

        private int _hubId;
        public int HubId
        {
            get
            {
                return this._hubId;
            }
            set
            {
                this._hubId = value;
            }
        }

        private string _hubName = "";
        public string HubName
        {
            get
            {
                return this._hubName;
            }
            set
            {
                this._hubName = value;
            }
        }

        #endregion

        #region Instance Members

        public override string ToString()
        {
            // The second argument is only the starting capacity; the builder grows as each field
            // is appended after the base text.
            StringBuilder sb = new StringBuilder(base.ToString(), 7);
            sb.Append("; IP=");
            sb.Append(this.IPAddress);
            sb.Append("; Lower3rdSegmentDelay=");
            sb.Append(this.Lower3rdSegmentDelay);
            sb.Append("; Online=");
            sb.Append(this.Online);
            sb.Append("; Collision=");
            sb.Append(this.Collision);
            sb.Append("; Graphic Update Available=");
            sb.Append(this.GraphicUpdateAvailable);
            sb.Append("; Hub=");
            sb.Append(this.HubName);
            sb.Append("; Time Adjust=");
            sb.Append(this.TimeAdjustString);
            return sb.ToString();
        }

        #endregion
    }
}
