using Flow.Common;
using Flow.FlowCode.Tag;
using System;
using System.Collections.Generic;
using System.Web;
using Telerik.Web.UI;
using System.Xml.Serialization;

namespace Flow.FlowCode
{
    /*
     * ScheduleItem holds all the info needed for updating the data for the master schedule and its related tags for both the Brandos and Programs
     * */


    public class ScheduleItem
    {
        public static int MaxRecurCount = 999;

        private int _id;
        private string _title;
        private DateTime _startTime;
        private DateTime _endTime;
        private Nullable<DateTime> _expiry; // snipes only
        private RecurrenceRule _recurrenceRule;
        private Object _recurrenceParent;
        private RecurrenceState _recurrenceState;
        private int _resourceID;
        private TalmeviaType _resourceType;
        private int _channelID;
        private readonly int _userModified;
        private string _additionalFeedback;
        private TimeSpan? _tagTime = null;
        private DateTime? _countdownTo = null;
        private List<ScheduleTag> _tags = new List<ScheduleTag>();
        private string _rating;
        private int? _sponsorId;

		// Snipes only
		public bool IsSnipe => _resourceType == TalmeviaType.Lower3rds || _resourceType == TalmeviaType.Lower3rdTails;
		public bool IsLive { get; set; }

        // Holds the resolved name of the user who modified the item.
        public string UserModifiedName { get; set; }

        // Used for grooming the schedule.
        public IEnumerable<DateTime> FilteredOccurences { get; set; }

        /// <summary>
        /// A call with no arguments binds here rather than to the optional-parameter overload, so
        /// no session is read and UserModified stays 0.
        /// </summary>
        private ScheduleItem()
        {
            _id = 0;
            IsLive = false;
            // Only anonymous constructor is for grooming purpose.
        }

        private ScheduleItem(bool isEditable = true)
        { // No outside accessor needed for this.
            _id = 0;
            IsLive = false;
            // Non-editable items never touch the session and keep UserModified at 0.
            if (isEditable)
            {
                try
                {
                    // A missing uID converts to 0 without throwing. Only a missing context or an
                    // unconvertible value reaches the catch below.
                    _userModified = Convert.ToInt32(HttpContext.Current.Session["uID"]);
                }
                catch
                {
                    throw new Exception("No valid user session found. You have probably timed out.");
                }
            }
        }

        public ScheduleItem(
			string TitleIn,
			DateTime StartIn,
			DateTime EndIn,
			int ChannelIDIn,
			int ResourceIDIn,
			TalmeviaType ResourceTypeIn,
			bool isEditable = true) : this(isEditable)
        {
            _title = TitleIn;
            _startTime = StartIn;
            // fixEndTime reads _startTime, so the start must be set first. It must also run before
            // SanityCheck, or a midnight end on the start's date fails the start-after-end check.
            _endTime = EndIn; fixEndTime();
            _channelID = ChannelIDIn;
            _resourceID = ResourceIDIn;
            _resourceType = ResourceTypeIn;
            _recurrenceState = RecurrenceState.NotRecurring;
            SanityCheck();
        }

        public ScheduleItem(
            string TitleIn,
            DateTime StartIn,
            DateTime EndIn,
            int ChannelIDIn,
            int ResourceIDIn,
            TalmeviaType ResourceTypeIn,
            string RatingIn,
            bool isEditable = true) : this(isEditable)
        {
            _title = TitleIn;
            _startTime = StartIn;
            _endTime = EndIn;
            fixEndTime();
            _channelID = ChannelIDIn;
            _resourceID = ResourceIDIn;
            _resourceType = ResourceTypeIn;
            _recurrenceState = RecurrenceState.NotRecurring;
            Rating = RatingIn;
            SanityCheck();
        }

        public ScheduleItem(
			string TitleIn,
			DateTime StartIn,
			DateTime EndIn,
			int ChannelIDIn,
			int ResourceIDIn,
			TalmeviaType ResourceTypeIn,
			RecurrenceRule RecurrenceRuleIn,
			RecurrenceState RecurrenceStateIn,
			bool isEditable = true) : this(TitleIn, StartIn, EndIn, ChannelIDIn, ResourceIDIn, ResourceTypeIn, isEditable)
        {
            // A null rule forces NotRecurring, whatever state was passed in. The chained
            // constructor has already fixed the end time, so the duration below uses the adjusted
            // end.
            if (RecurrenceRuleIn != null)
            {
                _recurrenceRule = RecurrenceRuleIn;
                _recurrenceState = RecurrenceStateIn;
                fixRecurrenceRule();
            }
            else
                _recurrenceState = RecurrenceState.NotRecurring;
        }

        public ScheduleItem(
			string TitleIn,
			DateTime StartIn,
			DateTime EndIn,
			int ChannelIDIn,
			int ResourceIDIn,
			TalmeviaType ResourceTypeIn,
			string RatingIn,
			RecurrenceRule RecurrenceRuleIn,
			RecurrenceState RecurrenceStateIn,
			bool isEditable = true) : this(TitleIn, StartIn, EndIn, ChannelIDIn, ResourceIDIn, ResourceTypeIn, RatingIn, isEditable)
        {
            if (RecurrenceRuleIn != null)
            {
                _recurrenceRule = RecurrenceRuleIn;
                _recurrenceState = RecurrenceStateIn;
                fixRecurrenceRule();
            }
            else
                _recurrenceState = RecurrenceState.NotRecurring;
        }

        public ScheduleItem(Telerik.Web.UI.Appointment AppointmentIn) : this(true)
        {
            _id = Convert.ToInt32(AppointmentIn.ID);

            _title = AppointmentIn.Subject;

            _startTime = AppointmentIn.Start;
            _endTime = AppointmentIn.End;

            // TryParse gives null for an empty or unreadable rule, which leaves the item
            // non-recurring as far as this class is concerned.
            _recurrenceRule = RecurrenceRule.TryParse(AppointmentIn.RecurrenceRule);
            _recurrenceParent = AppointmentIn.RecurrenceParentID;

            ResourceCollection appResources = AppointmentIn.Resources;
            Resource rscType = appResources[0];

            // IsSnipe reads _resourceType, so the type must be set before the expiry check below.
            // The first resource is taken as the type resource.
            _resourceType = (TalmeviaType)Convert.ToInt32(rscType.Key);
            _recurrenceState = AppointmentIn.RecurrenceState;
            _resourceID = Convert.ToInt32(AppointmentIn.Attributes["ResourceID"]);

            if (AppointmentIn.Attributes["TagTime"] != null)
            {
                _tagTime = TimeSpan.Parse(AppointmentIn.Attributes["TagTime"]);
            }

            if (AppointmentIn.Attributes["CountdownTo"] != null)
            {
                _countdownTo = DateTime.Parse(AppointmentIn.Attributes["CountdownTo"]);
            }

            if (AppointmentIn.Attributes["Rating"] != null)
            {
                _rating = AppointmentIn.Attributes["Rating"];
            }

            if (AppointmentIn.Attributes["IsLive"] != null)
                IsLive = AppointmentIn.Attributes["IsLive"] == bool.TrueString;

            // Unlike the other attributes, an empty string is skipped here as well as null.
            if (IsSnipe && !string.IsNullOrEmpty(AppointmentIn.Attributes["Expiry"]))// snipes only
                _expiry = DateTime.Parse(AppointmentIn.Attributes["Expiry"]);

            if (AppointmentIn.Attributes["SponsorId"] != null)
                SponsorId = Convert.ToInt32(AppointmentIn.Attributes["SponsorId"]);

            // The end and expiry are fixed before SanityCheck, and FixExpiryTime needs the fixed
            // end, so this order is required.
            fixEndTime();
            FixExpiryTime();
            SanityCheck();
        }

        public void SanityCheck()
        {
            if (string.IsNullOrEmpty(_startTime.ToString()))
            {
                throw new RecordedException("A start time must be set.");
            }

            if (string.IsNullOrEmpty(_endTime.ToString()))
            {
                throw new RecordedException("An end time must be set.");
            }

            if (_startTime > _endTime)
            {
                throw new RecordedException("Your start time is after your end time.");
            }

            if (_startTime == _endTime)
            {
                throw new RecordedException("Your end time is the same as your start time.");
            }

            // The tag time is a time of day. It may not be earlier than the start's time of day.
            if (TagTime != null && (StartTime - StartTime.Date) > TagTime)
            {
                throw new RecordedException("Your tag time is before your start time.");
            }

            // Expiry is compared to the start by time of day only, which relies on FixExpiryTime
            // having moved it onto the start's date.
            if (IsSnipe && Expiry != null)
            {
                if (StartTime.TimeOfDay > Expiry.Value.TimeOfDay)
                {
                    throw new RecordedException("Your expiry time is before your start time.");
                }
                if (StartTime.TimeOfDay == Expiry.Value.TimeOfDay)
                {
                    throw new RecordedException("Your expriy time is the same as your start time.");
                }
            }
        }

        public void fixRecurrenceRule()
        {
            if (_recurrenceRule != null)
            {
                // The range is tied to this item's own times, so set the start and end before
                // calling this.
                _recurrenceRule.Range.Start = _startTime;
                _recurrenceRule.Range.EventDuration = EndTime - _startTime;
                // int.MaxValue is left untouched, so a rule with no count limit is never capped.
                // Any other count above MaxRecurCount is cut down, so 5000 becomes 999 and the
                // feedback text is set.
                if (_recurrenceRule.Range.MaxOccurrences != int.MaxValue)
                {
                    if (_recurrenceRule.Range.MaxOccurrences > MaxRecurCount)
                    {
                        _recurrenceRule.Range.MaxOccurrences = ScheduleItem.MaxRecurCount;
                        // The leading space lets this text be appended to other messages.
                        _additionalFeedback = String.Format(" limited to {0} occurrences.", MaxRecurCount);
                    }
                }
            }
        }

        public void CopyOtherScheduleExtras(ScheduleItem i)
        {
            // for when an item is deleted or updated in a way that it can't update itself, like the startime for a recurrence parent.
            RecurrenceParentID = i.RecurrenceParentID;
            // Only these extras are copied. Expiry is copied as it is, without FixExpiryTime.
            CountdownTo = i.CountdownTo;
            TagTime = i.TagTime;
            IsLive = i.IsLive;
            Expiry = i.Expiry;
            SponsorId = i.SponsorId;
        }

        public void LoadOthersScheduleExtras(int MasterScheduleID)
        {
            // Programs carry no tags. For other types, the list is replaced by what is stored, not
            // merged.
            if (ResourceType != TalmeviaType.Programs)
            {
                var tagDao = new ScheduleTagDAO(_resourceType);
                _tags = tagDao.GetMasterScheduleTags(MasterScheduleID);
            }
        }

        /// <summary>
        /// An end at exactly midnight (seconds ignored) is read as the end of a day. If it falls on
        /// a later date than the start it moves back to 23:59:59 on the previous date, so a 22:00
        /// start with a 00:00 end the next day becomes 23:59:59 on the start's day. Otherwise it
        /// becomes 23:59:59 on its own date.
        /// </summary>
        private void fixEndTime()
        {
            if (_endTime.Hour == 0 && _endTime.Minute == 0)
            {
                if (_endTime.Date > _startTime.Date)
                    _endTime = _endTime.Date.AddDays(-1) + new System.TimeSpan(23, 59, 59);
                else _endTime = _endTime.Date + new System.TimeSpan(23, 59, 59);
            }
        }

        /// <summary>
        /// If the expiry's time of day is before the end's, it is raised to the end. It is then
        /// moved onto the start's date, keeping its time of day. With a 10:00 start, an 11:00 end
        /// and a 10:30 expiry, the result is 11:00 on the start's date.
        /// </summary>
        private void FixExpiryTime()
        {
            if (Expiry != null)
            {
                if (Expiry.Value.TimeOfDay < EndTime.TimeOfDay)
                {
                    Expiry = EndTime;
                }

                Expiry = StartTime.Date.Add(Expiry.Value.TimeOfDay);
            }
        }

        public void AddTag(TagEditorItem newTag)
        {
            // The nested initializer fills the Tag object that ScheduleTag already holds, and the
            // tag takes the current _id, which is 0 on a new item.
            _tags.Add(new ScheduleTag
            {
                ScheduleId = _id,
                Tag =
                {
                    Id = newTag.TagId,
                    Key = newTag.Key
                },
                Value = newTag.Value,
                TagTable = ResourceDAO.GetTableName(_resourceType)
            });
        }

        public override string ToString()
        {
            // The output holds HTML line breaks, so it is meant for display in a page.
            return String.Format("{0} - {1}<br />start: {2} | end: {3} | expires: {4} <br />channel ID: {5}<br />resource ID: {6} | resource type ID: {7}<br />recurrence rule: {8} | recurrence type: {9} | recurrence parent: {10}",
                _id, _title, _startTime, _endTime, _expiry, _channelID, _resourceID, _resourceType.ToString(), _recurrenceRule, _recurrenceState.ToString(), _recurrenceParent);
        }

        /**
         * Determines if 2 schedule items have the same recurrence/parent
         * 
         * @params item  The schedule item to be compared to. 
         * */
        public bool SameScheduleItemProperties(ScheduleItem item)
        {
            if (ResourceType != item.ResourceType)
                return false;

            if (ResourceID != item.ResourceID)
                return false;

            // Start times are compared by time of day only, so items on different dates can still
            // match.
            if (StartTime.TimeOfDay != item.StartTime.TimeOfDay)
                return false;

            // Two items with no rule match. If only one has a rule, they do not match.
            if (RecurrenceRule == null && item.RecurrenceRule == null)
                return true;

            if (RecurrenceRule != null && item.RecurrenceRule != null)
                if (RecurrenceRule.Pattern == item.RecurrenceRule.Pattern)
                    return true;

            return false;
        }

        /**
         * Determines if 2 schedule items occurrence list are the same 
         * 
         * @params list     The list to be compaired to.
         * @returns bool    Returns false if there are any differneces, true if they are identicle.
         **/
        public bool SameOccurrencesList(IEnumerable<DateTime> list)
        {
            if (RecurrenceRule == null && list == null)
                return true;

            if (RecurrenceRule == null || list == null)
                return false;

            // The symmetric difference is empty only when both hold the same set of dates. Order
            // and duplicates are ignored.
            HashSet<DateTime> comp = new HashSet<DateTime>(RecurrenceRule.Occurrences);
            comp.SymmetricExceptWith(list);

            return comp.Count == 0;
        }

        #region getter and setters
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /***
         * The start time for the shceduled item.
         * @returns DateTime
         * */
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        /**
         * @returns DateTime
         * @sets DateTime
         * */
        public DateTime EndTime
        {
            get { return _endTime; }
            // The end is fixed against the current start, so set StartTime before EndTime.
            set { _endTime = value; fixEndTime(); }
        }

        public Nullable<DateTime> Expiry
        {
            get { return _expiry; }
            set { _expiry = value; }
        }

        /**
         * If this returns 0 it means we are talking about a program, since programs don't use the recurrence editor.
         * @returns int
         * @sets int
         * */
        public int Channel
        {
            get { return _channelID; }
            set { _channelID = value; }
        }

        /**
         * The recurrence rule of the scheduled item.
         * 
         * @returns RecurrenceRule
         * @sets RecurrenceRule
         * */
        public RecurrenceRule RecurrenceRule
        {
            get { return _recurrenceRule; }
            set { _recurrenceRule = value; }
        }

        /**
         * This is the id for the schedule item that is the master of occurrences, we need this when it is updated, this is sometimes blank 
         * 
         * @returns Object
         * @sets Object
         */
        public Object RecurrenceParentID
        {
            get { return _recurrenceParent; }
            set { _recurrenceParent = value; }
        }

        /**
         * When this is set the scheduler has to pass it to the Appointment object, but it isn't one of it's properties
         * 
         * @returns RecurrenceState
         * @sets RecurrenceState
         * */
        public RecurrenceState RecurrenceState
        {
            get { return _recurrenceState; }
            set { _recurrenceState = value; }
        }

        /**
         * Resource id, for a talmevia, this is the brands id, for a program, this will be the program id. The external keys.
         * Note this will also pass the bogus resource id in to the scheduler object, so if you have trouble, try setting it to 0.
         * 
         * @returns int 
         * @sets int
         * */
        public int ResourceID
        {
            get { return _resourceID; }
            set { _resourceID = value; }
        }

        /**
         * This sets the Brandos/Programs type
         * 
         * @returns TalmeviaType
         * @sets TalmeviaType
         * */
        public TalmeviaType ResourceType
        {
            get { return _resourceType; }
            set { _resourceType = value; }
        }

        /// <summary>
        /// Used when a singular version is needed for frontend flexability
        /// </summary>
        /// <returns></returns>
        public string ResourceTypeSingular
        {
            // Drops the last character of the enum name, so Programs gives Program.
            get { return _resourceType.ToString().Substring(0, _resourceType.ToString().Length - 1); }
        }

        /// <summary>
        /// Used when a singular version of the int is needed for frontend flexability
        /// </summary>
        /// <returns></returns>
        public int ResourceTypeID
        {
            // This is the enum's numeric value, the same as casting _resourceType to int.
            get { return (int)Enum.Parse(typeof(TalmeviaType), _resourceType.ToString()); }
        }

        public List<ScheduleTag> DynamicTags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        public int DynamicTagCount
        {
            get
            {
                // DynamicTags can be set to null, so a null list counts as 0.
                if (_tags == null)
                    return 0;
                return _tags.Count;
            }
        }

        public int? SponsorId
        {
            get { return _sponsorId; }
            set
            {
                // A sponsor id of 0 means cleared and is stored as null.
                if (value == 0 && value.HasValue)
                {
                    _sponsorId = null;
                    return; // sponsor was clared or unset.
                }

                _sponsorId = value;
            }
        }

        public int UserModified
        {
            get { return _userModified; }
        }

        /**
         * This is the little xtra that the system adds to the submitted recurrence (currently only used for limiting maxOccurrences)
         */
        public string AdditionalFeedback
        {
            get { return _additionalFeedback; }
        }

        public TimeSpan? TagTime
        {
            get { return _tagTime; }
            set { _tagTime = value; }
        }
        
        public DateTime? CountdownTo
        {
            get { return _countdownTo; }
            set { _countdownTo = value; }
        }

        /// <summary>
        /// A null rating is still written to XML, marked as nil.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Rating
        {
            get { return _rating; }
            set { _rating = value; }
        }
        #endregion
    }
}
