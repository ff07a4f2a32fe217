namespace Flow.Common
{
    public class UtilityStatusSummary
    {
        public int GoodCount { get; set; } // count of active records

        public int BadCount { get; set; }

        public UtilityStatusSummary()
        {}

        public UtilityStatusSummary(int good, int bad)
        {
            GoodCount = good;
            BadCount = bad;
        }

    } // end UtilityStatusSummary
} // end namespace Flow.Common
