/*
 * Holds a four-number update version and uses it to order, format and locate update scripts. A
 * build date maps to generation (years since 2008), month, week of month and day of week. The same
 * numbers print as Version "G.M.W.D", as VersionAlt "G.M.W00D", or as a script path, and the
 * string constructor parses VersionAlt back. Under CompareTo, a sort puts the newest version
 * first.
 */
using System;
using System.Globalization;

namespace Flow.Common
{
    public class UpdateItem : IComparable
    {
        #region PROPERTIES

        public int GenerationVersion { get; set; }
        public int MonthVersion { get; set; }
        public int WeekVersion { get; set; }
        public int DayVersion { get; set; }

        public enum UpdateStatus
        {
            UpdateNeeded,
            Exists,
            Successful,
            Error
        }

        public UpdateStatus UpdateItemStatus { get; set; }

        public string UpdateDetails { get; set; }

        public string Version
        {
            get { return string.Format("{0}.{1}.{2}.{3}", GenerationVersion, MonthVersion, WeekVersion, DayVersion); }
        }

        public string VersionAlt
        {
            get
            {
                // Week and day share one dotted part joined by "00", so week 3 and day 4 give
                // "3004".
                return string.Format("{0}.{1}.{2}00{3}",
                                     GenerationVersion,
                                     MonthVersion,
                                     WeekVersion,
                                     DayVersion);
            }
        }

        #endregion

        #region CTOR

        public UpdateItem()
        {
        }

        public UpdateItem(DateTime buildDateIn)
        {
            // A 2012 date gives generation 4; DayOfWeek runs from 0 for Sunday to 6 for Saturday.
            GenerationVersion = buildDateIn.Year - 2008;
            MonthVersion = buildDateIn.Month;
            WeekVersion = GetWeekOfMonth(buildDateIn);
            DayVersion = (int)buildDateIn.DayOfWeek;
        }

        public UpdateItem(int generationVersionIn, int monthVersionIn, int weekVersionIn, int dayVersionIn)
        {
            GenerationVersion = generationVersionIn;
            MonthVersion = monthVersionIn;
            WeekVersion = weekVersionIn;
            DayVersion = dayVersionIn;
        }

        public UpdateItem(string altVersionStyleIn)
        {
            string[] splitVersion = altVersionStyleIn.Split('.');
            GenerationVersion = Convert.ToInt32(splitVersion[0]);
            MonthVersion = Convert.ToInt32(splitVersion[1]);

            // Turns the "00" separator into a single '0' and splits on '0', so "2004" gives week 2
            // and day 4. An empty day part means day 0. A week value that itself contains a zero
            // splits into the wrong parts or throws.
            string[] weekDaySplit = splitVersion[2].Replace("00", "0").Split('0');
            WeekVersion = Convert.ToInt32(weekDaySplit[0]);
            // For Sunday (day 0), "3000" becomes "300" after the Replace and splits into "3", "",
            // "", so the day reads 0.
            DayVersion = weekDaySplit[1].Length == 0 ? 0 : Convert.ToInt32(weekDaySplit[1]);
        }

        #endregion

        #region HELPERS

        public string InstallLocation(string installFolderIn, string filePrefixIn)
        {
            return string.Format("{0}\\db\\update\\{1}_UPDATE_{2}-{3}-{4}-{5}.sql",
                                 installFolderIn,
                                 filePrefixIn,
                                 GenerationVersion,
                                 MonthVersion,
                                 WeekVersion,
                                 DayVersion);
        }

        private int GetWeekOfMonth(DateTime buildDateIn)
        {
            DateTime firstOfMonth = new DateTime(buildDateIn.Year, buildDateIn.Month, 1);

            // Steps forward to the last day of the date's week, the day before the current
            // culture's first day, so the result depends on the machine's culture. For 15 March
            // 2012 with Sunday first, it stops on the 17th, 16 days after the 1st; 16/7 truncates
            // to 2, plus 1 gives week 3.
            while (buildDateIn.Date.AddDays(1).DayOfWeek != CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)
                buildDateIn = buildDateIn.AddDays(1);

            return
                (int)
                Math.Truncate(buildDateIn.Subtract(firstOfMonth).TotalDays/7f) + 1;
        }

        #endregion

        #region COMPARE

        public int CompareTo(object compareToIn)
        {
            // Only the exact UpdateItem type is accepted; a subclass instance reaches the throw,
            // and a null argument fails at GetType.
            if (compareToIn.GetType() == typeof(UpdateItem))
            {
                UpdateItem toCompare = (UpdateItem) compareToIn;

                // Returns 1 when the other item is newer, the reverse of the usual sign, so an
                // ascending sort lists the newest first.
                if (toCompare.GenerationVersion > GenerationVersion)
                    return 1;
                if (toCompare.GenerationVersion < GenerationVersion)
                    return -1;

                if (toCompare.MonthVersion > MonthVersion)
                    return 1;
                if (toCompare.MonthVersion < MonthVersion)
                    return -1;

                if (toCompare.WeekVersion > WeekVersion)
                    return 1;
                if (toCompare.WeekVersion < WeekVersion)
                    return -1;

                if (toCompare.DayVersion > DayVersion)
                    return 1;
                if (toCompare.DayVersion < DayVersion)
                    return -1;

                return 0;
            }

            throw new Exception("This comparer only handles objects of UpdateItem type");
        }

        #endregion
    }
}
