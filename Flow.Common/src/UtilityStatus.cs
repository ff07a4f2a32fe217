/*
 * Simple id and name pair. The id starts at 0 and the name at an empty string until they are set.
 */
using System;

namespace Flow.Common
{
    public class UtilityStatus
    {
        private int _id = 0;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }


        private string _name = String.Empty;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

    } // end UtilityStatus
} // end namespace Flow.Common
