using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using System.Data;
using System.Data.SqlClient;

using MySql.Data.MySqlClient;

using System.Web.UI;
using Flow.Common;
using Flow.Data;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace Flow.FlowCode
{
    /// <summary>
    /// Static helpers for titles, drop-downs, control panel alerts and HTML link fragments.
    /// </summary>
    public static class TalmeviaHelper
    {        
        /// <summary>
        /// Use a master page instead of this..
        /// </summary>
        /// <param name="titleIn"></param>
        /// <param name="mPage"></param>
        public static void SetTitle(string titleIn, Page mPage)
        {
            Serial ser = new Serial();
            // Option 4 uses the Brand-it title; all other options use the product name from the
            // serial.
            mPage.Title = ((ser.GetOption != 4)
                ? string.Format("Flow for {0} | {1}", ser.GetProductName, titleIn)
                : string.Format("XPression Brand-it | {0}", titleIn));
        }

        /// <summary>
        /// Return a string with '\r\n' or '\n' replaced with '<br />'
        /// </summary>
        /// <param name="contentIn"></param>
        /// <returns></returns>
        public static string ContentFormat(string contentIn)
        {
            // "\r\n" is replaced first so a Windows line break becomes one tag, not two: "a\r\nb"
            // gives "a<br />b".
            string work1 = contentIn.Replace("\r\n", "<br />");
            return work1.Replace("\n", "<br />");
        }

        /// <summary>
        /// Populate a dropdown box from a string take address following SQL format:
        /// SELECT field1, field2 FROM table
        /// </summary>
        /// <param name="drpRefIn">Controller</param>
        /// <param name="tableSQL">SQL query</param>
        /// <param name="field1">Field containing DISPLAY information</param>
        /// <param name="field2">Field containg VALUE information</param>
        /// <param name="selectedValue">Value containg item to be marked as selected</param>
        public static void PopulateDropDown(ref System.Web.UI.WebControls.DropDownList drpRefIn, 
            string tableSQL, 
            string field1, 
            string field2, 
            string defaultText,
            string defaultValue, 
            string selectedValue)
        {
            System.Web.UI.WebControls.ListItem[] zItems =
                PopulateDropDown(tableSQL, field1, field2, defaultText, defaultValue);

            foreach (System.Web.UI.WebControls.ListItem li in zItems)
            {
                drpRefIn.Items.Add(li);
            }

            // Setting SelectedValue to a value not in the list makes the DropDownList throw.
            drpRefIn.SelectedValue = selectedValue;
        }
        public static void PopulateDropDown(ref System.Web.UI.WebControls.DropDownList drpRefIn, 
            string tableSQL, 
            string field1, 
            string field2,
            string defaultText,
            string defaultValue)
        {
            System.Web.UI.WebControls.ListItem[] zItems =
                PopulateDropDown(tableSQL, field1, field2, defaultText, defaultValue);

            foreach (System.Web.UI.WebControls.ListItem li in zItems)
            {
                drpRefIn.Items.Add(li);
            }
        }

        /// <summary>
        /// Allows dictionary values to be safely used without an [ATTRIBUTE] of
        /// nonconformance with CLS Compliance
        /// </summary>
        /// <param name="tableSQL">SQL address</param>
        /// <param name="field1">field containing DISPLAY info</param>
        /// <param name="field2">field containing VALUE info</param>
        /// <returns>System.Web.UI.WebControls.ListItem[] results</returns>
        public static System.Web.UI.WebControls.ListItem[] PopulateDropDown(string tableSQL, 
            string field1, 
            string field2, 
            string defaultText,
            string defaultValue)  
        {
            // The first item is always a default entry, so the result has rows + 1 items even when
            // the query returns nothing.
            System.Web.UI.WebControls.ListItemCollection z = new System.Web.UI.WebControls.ListItemCollection();

            using (MySqlConnection tcon = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                tcon.Open();

                using (MySqlDataReader dr = QuickDataHelper.GetMySqlDataReader(tcon, tableSQL, null))
                {
                    // An empty defaultText uses the placeholder for both text and value and
                    // ignores defaultValue.
                    if (defaultText == "")
                    {
                        z.Add(new System.Web.UI.WebControls.ListItem("[choose from below]", "[choose from below]"));
                    }
                    else
                    {
                        z.Add(new System.Web.UI.WebControls.ListItem(defaultText, defaultValue));
                    }

                    while (dr.Read())
                    {
                        // field1 is the display text and field2 the value; a missing column name
                        // throws from the reader.
                        z.Add(new System.Web.UI.WebControls.ListItem(dr[field1].ToString(), dr[field2].ToString()));
                    }
                }
            }

            System.Web.UI.WebControls.ListItem[] liResults = new System.Web.UI.WebControls.ListItem[z.Count];

            z.CopyTo(liResults, 0); 

            return liResults;
        }


        /// <summary>
        /// Function that takes a DateTime and gives back the
        /// days until a given Sunday.
        /// </summary>
        /// <param name="dateFrom">dateTime string to evaluate</param>
        /// <returns>int (number of days until this date's sunday)</returns>
        public static int DaysUntilSunday(DateTime dateFrom, bool nextSunday)
        {
            //get nums of days until Sunday
            int daysUntilLastSun = 0;
            int daysUntilNextSun = 0;

            // Example: Wednesday gives 3 back to last Sunday and 4 forward to next; Sunday gives 0
            // back but 7 forward, so "next" is never today.
            switch (dateFrom.DayOfWeek.ToString())
            {
                case "Sunday":
                    daysUntilLastSun = 0;
                    daysUntilNextSun = 7;
                    break;
                case "Monday":
                    daysUntilLastSun = 1;
                    daysUntilNextSun = 6;
                    break;
                case "Tuesday":
                    daysUntilLastSun = 2;
                    daysUntilNextSun = 5;
                    break;
                case "Wednesday":
                    daysUntilLastSun = 3;
                    daysUntilNextSun = 4;
                    break;
                case "Thursday":
                    daysUntilLastSun = 4;
                    daysUntilNextSun = 3;
                    break;
                case "Friday":
                    daysUntilLastSun = 5;
                    daysUntilNextSun = 2;
                    break;
                case "Saturday":
                    daysUntilLastSun = 6;
                    daysUntilNextSun = 1;
                    break;
            }

            //pick one of nums!
            if (nextSunday) { return daysUntilNextSun; } else { return daysUntilLastSun; }
        }

        /// <summary>
        /// Simple method used to maintain a lot of strings for various alerts going off
        /// 
        /// HUB-AWARE LOOKUP
        /// </summary>
        /// <param name="fireThisAlert">STRING -- either SCHEDULECOLLISIONS, ERRORS, AUDITS</param>
        /// <param name="mconnIn">CONNECTION -- needs one!</param>
        public static void FireAdminAlerts(string fireThisAlert, MySqlConnection mconnIn)
        {
            // The mconnIn argument is not used; each branch opens or requests its own connection.
            string iconUpdate;

            string sqlQuery;
            Dictionary<string, object> queryParams = null;

            switch (fireThisAlert)
            {
                case "SCHEDULECOLLISIONS":

                    sqlQuery = "SELECT NAME AS chanName FROM channel " +
                            "JOIN sr_users_hub ON channel.location=sr_users_hub.hub_name " +
                            "JOIN sr_users ON sr_users_hub.ID=sr_users.usr_hub " +
                            "WHERE collision=1 AND sr_users.ID=@userId;";
                    queryParams = new Dictionary<string, object>(1);
                    queryParams.Add("userId", HttpContext.Current.Session["uID"].ToString());

                    //overwrite for ALL users
                    if (FlowUser.CurrentUserHubId == HubDAO.AllHubsId)
                    {
                        sqlQuery = string.Format("SELECT NAME AS chanName FROM channel WHERE collision=1;");
                        queryParams = null;
                    }

                    //open connection
                    using (MySqlConnection tcon = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
                    {
                        tcon.Open();

                        using (MySqlDataReader dr = QuickDataHelper.GetMySqlDataReader(tcon, sqlQuery, queryParams))
                        {
                            string chanCount = String.Empty;

                            while (dr.Read())
                            {
                                chanCount = chanCount + dr["chanName"].ToString() + ", ";
                            }

                            tcon.Close();

                            // Old collision alerts are removed whether or not any collisions
                            // remain, so a cleared collision stops showing.
                            CleanControlPanelAlerts("collisions");

                            iconUpdate = "manage_collisions_active.png";

                            // Drops the trailing ", ": names "A, B, " become "A, B".
                            if (chanCount != "")
                            {
                                chanCount = chanCount.Substring(0, chanCount.Length - 2);
                                AddControlPanelAlert("Schedule Collisions on " + chanCount, "flow_collisionmanagement.aspx", "collisions", iconUpdate);
                            }
                        }

                    }
                    break;
                case "ERRORS":
                    // Each alert group is cleared before its count is checked, so a count of zero
                    // leaves no alert for that group.
                    CleanControlPanelAlerts("errors");

                    sqlQuery = "SELECT COUNT(ID) as errorsCount FROM sr_errors;";
                    int errorCount = Convert.ToInt32(QuickDataHelper.GetASingleObjectFromATable(sqlQuery, "errorsCount", null));

                    string linkTo = string.Format("{0}?rtype=ERR:ERR&ptrange=Y:0", "flow_reports.aspx");
                    if (errorCount > 0)
                    {
                        AddControlPanelAlert(errorCount.ToString() + " errors logged", linkTo, "errors", "meter_bad.png");
                    }
                    break;
                case "AUDITS":
                    CleanControlPanelAlerts("audits");

                    // Counts only audit rows dated today by the database server's clock.
                    sqlQuery = "SELECT COUNT(ID) as auditCount FROM sr_audit WHERE DATE(aud_date) = CURDATE();";
                    int auditsCount = Convert.ToInt32(QuickDataHelper.GetASingleObjectFromATable(sqlQuery, "auditCount", null));

                    string linkTo2 = string.Format("{0}?rtype=AUD:AUD&ptrange=D:0", "flow_reports.aspx");
                    if (auditsCount > 0)
                    {
                        AddControlPanelAlert(auditsCount.ToString() + " audit events today", linkTo2, "audits", "meter_good.png");
                    }
                    break;
            }
        }

        /// <summary>
        /// Clean an alert from the control panel alert queue
        /// </summary>
        /// <param name="alertTypeName"></param>
        public static void CleanControlPanelAlerts(string alertTypeName)
        {
            //make sure we dont have an error already!
            //delete errors here breaks the system!
            string sqlQuery = "DELETE FROM sr_controlpanel_alerts WHERE alr_lookupgroup=@typeName;";

            Dictionary<string, object> oDict = new Dictionary<string, object>(1);
            oDict.Add("typeName", alertTypeName);

            QuickDataHelper.SetDataRecord(sqlQuery, oDict, true);
        }

        /// <summary>
        /// Pause here and run an INSERT query to sr_controlpanel_alerts and possibly a 2nd query to
        /// update the control panel icon
        /// </summary>
        /// <param name="linkName"></param>
        /// <param name="linksTo"></param>
        /// <param name="lookupGroup"></param>
        public static void AddControlPanelAlert(string linkName, string linksTo, string lookupGroup, string iconUpdate)
        {
            string sqlQuery = "INSERT INTO sr_controlpanel_alerts (alr_linkName, alr_linkTo, alr_lookupGroup, alr_alertDate, alr_enabled) VALUES (@linkName, @linksTo, @lookupGroup, NOW(), 1);";

            Dictionary<string, object> oDict = new Dictionary<string, object>(3);
            oDict.Add("linkName", linkName);
            oDict.Add("linksTo", linksTo);
            oDict.Add("lookupGroup", lookupGroup);

            // The icon update only runs after the insert; an empty iconUpdate leaves the control
            // panel icon unchanged.
            QuickDataHelper.SetDataRecord(sqlQuery, oDict, true);

            //optional settings to change a given ICON
            if (iconUpdate != "")
            {
                //CHANGE THE ICON!
                sqlQuery = "UPDATE sr_controlpanel SET cp_icon=@iconUpdate WHERE cp_linkname=@lookupGroup;";

                // Added only now because the insert statement above has no @iconUpdate parameter.
                oDict.Add("iconUpdate", iconUpdate);

                QuickDataHelper.SetDataRecord(sqlQuery, oDict, true);
            }
        }

        /// <summary>
        /// Take 2 string[] and return a set of buttons in set-it-set-it-forget-it format!
        /// </summary>
        /// <param name="nameList">string[] of button text</param>
        /// <param name="navLink">string[] of button links</param>
        /// <param name="hrefClassIn">STRING class of A href class</param>
        /// <returns></returns>
        public static string SubNavButton(string[] nameList, string[] navLink, string hrefClassIn)
        {
            //combine the lists
            System.Text.StringBuilder outStr = new System.Text.StringBuilder();
            // navLink must be at least as long as nameList; empty names are skipped and their
            // links dropped.
            for (int i = 0; i < nameList.Length; i++)
            {
                if (nameList[i] != "")
                {
                    // Names, links and class go into the HTML without encoding.
                    outStr.Append(string.Format("<a href=\"{0}\" class=\"{1}\">{2}</a>",
                        navLink[i], hrefClassIn, nameList[i]));
                }
            }

            return outStr.ToString();
        }

        /// <summary>
        /// Takes A STRING and returns it formatted for Flow!
        /// </summary>
        /// <param name="imageFile">The icon PNG file name, SUFFIX is .PNG!</param>
        /// <param name="linkClass">CLASS value for the A HREF</param>
        /// <param name="linkContent">The text for the link</param>
        /// <param name="linkTo">The string that A HREF SHOULD GO TO - DEFAULT EMPTY STRING</param>
        /// <param name="iconSizeIn">The value to change to for ICON D x D in pixels, is an INT</param>
        /// <returns>A STRING</returns>
        public static string LinkFormat(string imageFile, string linkClass, string linkContent, string linkTo, int iconSizeIn)
        {
            // Placeholders are out of order: {0} link, {1} text, {2} class, {3} image file, {4}
            // icon height.
            string outPus = string.Format("<div style=\"padding-top:2px; padding-bottom:2px; '\"><a href=\"{0}\" class=\"{2}\"><img src=\"images/icons/{3}\" align=\"absmiddle\" border=\"0\" height=\"{4}\" hspace=\"4\">&nbsp;{1}</a></div>",
                linkTo, linkContent, linkClass, imageFile, iconSizeIn);
            return outPus;
        }
        
        /// <summary>
        /// Takes a CHANNELDTO and prints it out!
        /// </summary>
        /// <remarks>
        /// Added for convenience when finding online 
        /// Channels in the system (modded off LinkFormat)
        /// </remarks>
        /// <param name="c">ChannelDTO to process</param>
        /// <param name="linkClass">CSS or style to tie to HTML</param>
        /// <param name="linkTo">Destination URI</param>
        /// <param name="iconSizeIn">Pixel size of icon</param>
        /// <returns>Channel status</returns>
        public static string ChannelLinkFormat(Channel c, string linkClass, 
            string linkTo, int iconSizeIn)
        {
            // Icon shows online state; the info icon is added only when a graphic update is
            // available.
            string imgFile = c.Online ? "on_air_on.png" : "on_air_off.png";                     
            string updatemsg = "";
            
            if (c.GraphicUpdateAvailable)
            {
                updatemsg = "<img src=\"images/icons/info.png\" align=\"absmiddle\" border=\"0\" height=\"16\" hspace=\"4\" title=\"A graphic update is available.\">";
            }

            string outPus = string.Format("<div style=\"padding-top:2px; padding-bottom:2px; '\"><a href=\"{0}\" class=\"{2} channelLink\"><img src=\"images/icons/{3}\" align=\"absmiddle\" border=\"0\" height=\"{4}\" hspace=\"4\">&nbsp;{1}</a> {5}</div>",
                linkTo, c.Name, linkClass, imgFile, iconSizeIn, updatemsg);
            return outPus;
        } //ChannelLinkFormat

        /// <summary>
        /// Takes A STRING and returns it formatted for Flow!
        /// </summary>
        /// <param name="imageFile">The icon PNG file name, SUFFIX is .PNG!</param>
        /// <param name="linkClass">CLASS value for the A HREF</param>
        /// <param name="linkContent">The text for the link</param>
        /// <param name="iconSizeIn">The value to change to for ICON D x D in pixels, is an INT</param>
        /// <returns>A STRING</returns>
        public static string SubFormat(string imageFile, string linkClass, string linkContent, int iconSizeIn)
        {
            string outPus = string.Format("<div class=\"{0}\"><img src=\"images/icons/{1}\" align=\"absmiddle\" height=\"{2}px\">&nbsp;{3}</div>",
                linkClass, imageFile, iconSizeIn, linkContent);
            return outPus;
        }

        /// <summary>
        /// Change carriage return to handle escape seqs for JAVASCRIPT AND preserve CR, LF
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string CleanErrorTextForUserAlert(string message)
        {
            // Turns real line breaks into the two-character escapes so the text can sit inside a
            // JavaScript string literal.
            message = message.Replace("\r", "\\r");
            message = message.Replace("\n", "\\n");

            return message;
        }

        /// <summary>
        /// Checks if the RecurrenceRadScheduler element is set and if something is entered.
        /// If the element recurrentAppointment is not marked its exits with the Boolean True. If its marked it
        /// checks if the recurrenceRule is complete, meaning if the need information have been entered.
        /// If Recurrence is marked and Recurrence is complete the return value is True. Otherwise its false.
        /// parameter errormessage gets the raised Errormessage
        /// </summary>
        /// <param name="recurEditor"> RadScheduler Recurrence Editor </param>
        /// <param name="errorMessage"> returns the error message if the Recurrence Rule is not set </param>
        /// <returns></returns>
        public static bool IsRecurrenceRuleComplete(RadSchedulerRecurrenceEditor recurEditor, ref string errorMessage)
        {
            // No editor means nothing to check, so it counts as complete.
            if (recurEditor == null)
            {
                return true;
            }
            System.Web.UI.WebControls.CheckBox chk = (System.Web.UI.WebControls.CheckBox)recurEditor.FindControl("RecurrentAppointment");

            // Incomplete only if the recurrence box exists, is checked and no rule was produced;
            // errorMessage is left untouched otherwise.
            if (chk != null && chk.Checked && recurEditor.RecurrenceRule == null)
            {
                errorMessage = "You selected recurrence but did not complete all the required options. Please review.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Simple method that returns a channel name given a channel id
        /// </summary>
        /// <param name="channelIDIn">STRING -- channel id</param>
        /// <returns></returns>
        public static string ReturnChannelName(string channelIDIn)
        {
            ChannelDAO cDAO = new ChannelDAO();
            return cDAO.GetChannelName(channelIDIn);
        }
    }

    /// <summary>
    /// Simple constructor to fire "easy" default settings to the Tiny scheduler.
    /// </summary>
    public class TinySchedulePreview
    {
        
        private readonly DateTime _startDate;
        private readonly TimeSpan _startTime;
        private readonly TimeSpan _endTime;

        /// <summary>
        /// Returns Start Date and Times for related with the Tiny Scheduler
        /// The scheduler can't go until midnight and out the current day
        /// is the "sweet spot" to view.
        /// </summary>
        /// <param name="StartDateTimeIn"></param>
        public TinySchedulePreview(DateTime StartDateTimeIn)
        {
            // Keeps the caller's date unchanged unless it is 21:00 or later, when the hour is
            // moved back to 20.
            _startDate = StartDateTimeIn;

            // Example: 22:15 becomes 20:15, window 20:00 to 23:59:59, so the view never crosses
            // midnight.
            if (_startDate.Hour >= 21)
            {
                _startDate = new DateTime(_startDate.Year, _startDate.Month, _startDate.Day, 20, _startDate.Minute, _startDate.Second);
                _startTime = new TimeSpan(20, 0, 0);
                _endTime = new TimeSpan(23, 59, 59);
            }
            else if (_startDate.Hour > 0)
            {
                // Starts one hour before the given hour and spans four hours: 14:30 gives 13:00 to
                // 17:00; 20:xx gives 19:00 to 23:00.
                _startTime = new TimeSpan(_startDate.AddHours(-1).Hour, 0, 0);
                _endTime = new TimeSpan(_startTime.Hours + 4, 0, 0);
            }
            else
            {
                // At midnight the window cannot start an hour earlier, so it is 00:00 to 04:00.
                _startTime = new TimeSpan(0, 0, 0);
                _endTime = new TimeSpan(_startTime.Hours + 4, 0, 0);
            }
        }

        /// <summary>
        /// Shortened property clamps Date + Time composite
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
        }
        /// <summary>
        /// Shortened property clamps only the START time
        /// STARTTIME - (STARTTIME+1)
        /// </summary>
        public TimeSpan StartTime
        {
            get { return _startTime; }
        }
        /// <summary>
        /// Shortened property clamps only the END time
        /// (ENDTIME-1) - (ENDTIME)
        /// </summary>
        public TimeSpan EndTime
        {
            get { return _endTime; }
        }
    }
}
