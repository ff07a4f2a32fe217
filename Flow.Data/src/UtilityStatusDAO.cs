/*
 * Summarizes rows of the utility_status table, where each utility has a stored status code, the
 * time of that status and its next run time. The database function CalcUtilityStatus turns those
 * three columns into a calculated code, which the queries use to count, filter and sort.
 * CalcStatus computes a code in C# from the same three inputs. RefreshCounts is the only method
 * that sets GoodCount and ErrorCount, so they read zero until it has been called. GetStatusList
 * adds elapsed and remaining minutes and seconds to each row for display, and DeleteStatus removes
 * a row and audits it.
 */
using System;
using System.Data;
using System.Web;
using MySql.Data.MySqlClient;
using Flow.Common;
using System.ComponentModel;

namespace Flow.Data
{
    [DataObject]
    public class UtilityStatusDAO : BaseDAO
    {
        #region Members

        /// <summary>
        /// Tallies of "G" and "R" rows from the last RefreshCounts call, kept on the instance until
        /// the next refresh.
        /// </summary>
        private int _gCnt = 0;
        private int _rCnt = 0;

        public int GoodCount
        {
            get { return _gCnt; }
        }

        public int ErrorCount
        {
            get { return _rCnt; }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Resets both tallies before counting so repeated calls don't accumulate. Rows whose
        /// calculated code is anything other than "R" or "G" are counted in neither.
        /// </summary>
        public void RefreshCounts()
        {
            string query = "SELECT CalcUtilityStatus(`Status`, `StatusTime`, `NextRunTime`) calcStatus FROM utility_status";
            DataTable dt = RunCommand(new MySqlCommand(query));

            _gCnt = 0;
            _rCnt = 0;
            foreach (DataRow dr in dt.Rows)
            {
                switch (dr[0].ToString())
                {
                    case "R":
                        _rCnt++;
                        break;
                    case "G":
                        _gCnt++;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns "R" when the stored status is "R" or "Y", or when the run is overdue by more
        /// than its own interval. With last 10:00 and next 10:30 the interval is 30 minutes, so at
        /// 11:01 (31 minutes past next) it gives "R", while at 10:45 it gives "G". A value that
        /// cannot be converted, such as DBNull for a date, makes Convert throw and yields "?".
        /// </summary>
        public string CalcStatus(object status, object lastTime, object nextTime)
        {
            try
            {
                DateTime lastDate = Convert.ToDateTime(lastTime);
                DateTime nextDate = Convert.ToDateTime(nextTime);
                string tStatus = Convert.ToString(status);
                if (tStatus == "R" || tStatus == "Y" || (nextDate - lastDate) < (DateTime.Now - nextDate) )
                {
                    return "R";
                }
                return "G";
            }
            catch
            {
                return "?";
            }
        }

        public DataTable GetStatusDropDownList(Boolean includeBlank)
        {
            // The CASE puts "R" rows before "G" rows, then sorts by name. Any other code maps to
            // NULL, which MySQL sorts ahead of both in ascending order.
            string query = "SELECT s.`ID` itemId, s.`UtilityName` itemName FROM utility_status s ORDER BY CASE CalcUtilityStatus(s.`Status`, s.`StatusTime`, s.`NextRunTime`) WHEN 'R' THEN 0 WHEN 'G' THEN 1 END, s.`UtilityName` ";
            DataTable result = RunCommand(new MySqlCommand(query));
            if (includeBlank)
            {
                DataRow blank = result.NewRow();
                blank[0] = 0;
                blank[1] = "";
                result.Rows.InsertAt(blank, 0);
            }
            return result;
        }

        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public DataTable GetStatusList(string status)
        {
            // The database's CURRENT_TIMESTAMP is selected with each row, so the elapsed times
            // below are measured against the database clock rather than the web server's.
            string query = "SELECT CURRENT_TIMESTAMP AS `CurrentTime`, s.`ID`, s.`UtilityName`, s.`Module`, s.`Version`, CalcUtilityStatus(s.`Status`, s.`StatusTime`, s.`NextRunTime`) calcStatus, s.`Status`, s.`StatusTime`, s.`NextRunTime`, s.`StatusDetail`, s.`SystemName`, s.`SystemIP` FROM utility_status s WHERE CalcUtilityStatus(s.`Status`, s.`StatusTime`, s.`NextRunTime`) = @status ORDER BY s.`UtilityName`, s.`Version`";
            MySqlCommand cmd = new MySqlCommand(query);
            cmd.Parameters.AddWithValue("status", status);
            DataTable dt = RunCommand(cmd);
            // Columns added by name alone are typed as string, so the integers assigned below are
            // stored as text.
            dt.Columns.Add("lastTimeMin");
            dt.Columns.Add("lastTimeSec");
            dt.Columns.Add("nextTimeMin");
            dt.Columns.Add("nextTimeSec");

            TimeSpan ts;
            DateTime dtCurrent, dtLast, dtNext;

            foreach (DataRow dr in dt.Rows)
            {
                dtCurrent = Convert.ToDateTime(dr["CurrentTime"]);
                dtLast = Convert.ToDateTime(dr["StatusTime"]);
                // A null NextRunTime becomes DateTime.MinValue, which is never after the current
                // time, so the row falls to the zero branch.
                dtNext = (dr["NextRunTime"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(dr["NextRunTime"]));
                
                // min/sec since last run
                ts = (dtCurrent - dtLast);
                // Minutes are the floored total and seconds the remaining seconds component: 125
                // seconds elapsed gives lastTimeMin 2 and lastTimeSec 5.
                dr["lastTimeMin"] = Convert.ToInt32(Math.Floor(ts.TotalMinutes));
                dr["lastTimeSec"] = ts.Seconds;

                // min/sec until next run
                if (dtNext > dtCurrent)
                {
                    ts = (dtNext - dtCurrent);
                    dr["nextTimeMin"] = Convert.ToInt32(Math.Floor(ts.TotalMinutes));
                    dr["nextTimeSec"] = ts.Seconds;
                }
                else
                {
                    // A next run time at or before now shows 0 min 0 sec rather than a negative
                    // value.
                    dr["nextTimeMin"] = 0;
                    dr["nextTimeSec"] = 0;
                }
            }

            return dt;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Deletes by statusId; old_statusName is used only for the audit text. The audit entry is
        /// added only after the delete completes without error, and failures are reported with the
        /// encoded SQL, then rethrown wrapped.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public void DeleteStatus(int statusId, string old_statusName)
        {
            string query = "DELETE FROM utility_status WHERE `ID`=@statusId;";
            string name = old_statusName;

            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("statusId", statusId);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(query));
                throw new Exception("An error occured while trying to remove the utility status.", ex);
            }

            // add audit item
            AddAuditItem(AuditHelper.AuditType.DEL, string.Format("removed the {0} utility status", ApplyBold(name)));
        }

        #endregion
    }
}
