/*
 * Holds one start and end time pair, the shape MakeRecurrenceListFromRule uses to hand each
 * expanded recurrence to the schedule insert methods.
 */
using System;

namespace Flow.FlowCode
{
    public class Occurrence
    {
        private DateTime _startDate;
        private DateTime _endDate;

        /// <summary>
        /// Leaves both dates at DateTime.MinValue until they are set.
        /// </summary>
        public Occurrence()
        {
        }

        public Occurrence(DateTime sDateIn, DateTime eDateIn)
        {
            _startDate = sDateIn;
            _endDate = eDateIn;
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
    }
}
