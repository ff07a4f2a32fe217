/*
 * Builds example URLs for the "blade" API from form selections and shows them in read-only style
 * text boxes, one per tab (AsRun reports, program schedule, clients). Page_Init checks access
 * first. On the first load, Page_Load shows or hides each panel by licensed feature, selects the
 * first enabled tab, sets the option checkboxes from defaults and fills the lists. On later
 * postbacks it re-applies panel visibility from hdnTabClass. Each tab's change handler rebuilds
 * its URL from its own selections plus the shared CSV, date and extras helpers.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Flow.Common;
using Flow.FlowCode;
using System.Collections.Generic;
using Flow.Blade;
using System.Linq;

namespace Flow
{
    public partial class flow_urlApiAccess : System.Web.UI.Page
    {
        #region Page_Load

        protected void Page_Init(object sender, EventArgs e)
        {
            // Runs in Page_Init, so the access check happens before Page_Load fills any list or
            // builds any URL.
            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFVEW");
            TalmeviaHelper.SetTitle("BLADE", Page);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if(!IsPostBack)
            {
                // showFirstTab is passed through each SecurePanel call and stays true until the
                // first enabled panel has claimed the selected tab.
                var showFirstTab = true;
                var serialNumber = new Serial();
                // A feature counts only if the serial grants it and it is not in DisabledFeatures.
                var hasFeature = serialNumber.HasFeature(SerialEnum.TalmeviaFeatures.Program) && !serialNumber.DisabledFeatures.Contains(SerialEnum.TalmeviaFeatures.Program);
                // The call order Programs, AsRun, Client decides which tab is selected first; for
                // example, without the Program feature but with NextUp enabled, the AsRun tab is
                // selected.
                showFirstTab = SecurePanel(panelPrograms, hasFeature, showFirstTab);
                hasFeature = serialNumber.HasFeature(SerialEnum.TalmeviaFeatures.NextUp) && !serialNumber.DisabledFeatures.Contains(SerialEnum.TalmeviaFeatures.NextUp)
                          || serialNumber.HasFeature(SerialEnum.TalmeviaFeatures.TimedSnipe) && !serialNumber.DisabledFeatures.Contains(SerialEnum.TalmeviaFeatures.TimedSnipe);
                showFirstTab = SecurePanel(panelAsRun, hasFeature, showFirstTab);
                hasFeature = serialNumber.HasFeature(SerialEnum.TalmeviaFeatures.NextUp) && !serialNumber.DisabledFeatures.Contains(SerialEnum.TalmeviaFeatures.NextUp)
                          || serialNumber.HasFeature(SerialEnum.TalmeviaFeatures.TimedSnipe) && !serialNumber.DisabledFeatures.Contains(SerialEnum.TalmeviaFeatures.TimedSnipe);
                // The Client panel uses the same NextUp-or-TimedSnipe test as the AsRun panel.
                showFirstTab = SecurePanel(panelClient, hasFeature, showFirstTab);

                chkFormatting.Checked = DefaultPreferences.UsePrettyFormat;
                chkNewlines.Checked = DefaultPreferences.AllowNewLines;
                chkTimestamps.Checked = DefaultPreferences.IncludeTimestamp;
                chkOdbcDates.Checked = DefaultPreferences.UseOdbcDates;
                // Must run after the SecurePanel calls, because LoadControls fills only the panels
                // left visible.
                LoadControls();

                // Shows the user the date format the pickers expect.
                lblStartDateFormat.Text = pick_StartDate.DateInput.DateFormat;
                lblEndDateFormat.Text = pick_EndDate.DateInput.DateFormat;
            }
            else
            {
                // hdnTabClass holds the CssClass of the active panel, first set by SecurePanel;
                // only the panel whose CssClass matches stays displayed.
                StylePanel(panelAsRun, hdnTabClass.Value);
                StylePanel(panelPrograms, hdnTabClass.Value);
                StylePanel(panelClient, hdnTabClass.Value);

                // show/hide csv options
                var showCsvOptions = false;
                // The hidden field is found by name, so a value of AsRun finds hdnCsvStateAsRun;
                // if no field matches, the CSV options stay hidden.
                var currentCsvState = hdnCsvPlaceholder.FindControl("hdnCsvState" + hdnTabClass.Value) as HiddenField;
                if (currentCsvState != null)
                {
                    showCsvOptions = (currentCsvState.Value == "CSV");
                }
                panelCsvOptions.Attributes.CssStyle.Add("display", showCsvOptions ? "block" : "none");

                // enable csv custom textbox
                txtCsvCustomSeparator.Enabled = (String.Compare(hdnCsvSeparatorType.Value, "custom", true) == 0);
            }

            // check if end date is invalid
            if (pick_StartDate.SelectedDate != null &&
                pick_EndDate.SelectedDate == null)
            {
                // end date is now start date
                pick_EndDate.SelectedDate = pick_StartDate.SelectedDate;

                // increment the next day if time spans midnight
                if (pick_EndTime.SelectedTime != null && 
                    pick_StartTime.SelectedTime != null && 
                    pick_StartTime.SelectedTime >= pick_EndTime.SelectedTime)
                {
                    // Fills a missing end date from the start date; if the times cross midnight
                    // (start 22:00, end 02:00), the end moves to the next day.
                    pick_EndDate.SelectedDate = pick_EndDate.SelectedDate.Value.AddDays(+1);
                }
            }
            else if (pick_StartDate.SelectedDate == null &&
                     pick_EndDate.SelectedDate != null)
            {
                // end date is now start date
                pick_StartDate.SelectedDate = pick_EndDate.SelectedDate;

                // decrement the next day if time spans midnight
                if (pick_EndTime.SelectedTime != null &&
                    pick_StartTime.SelectedTime != null &&
                    pick_StartTime.SelectedTime >= pick_EndTime.SelectedTime)
                {
                    // Mirror case: a missing start date is taken from the end date and moved back
                    // a day when start time is not before end time.
                    pick_StartDate.SelectedDate = pick_StartDate.SelectedDate.Value.AddDays(-1);
                }
            }
        }

        private void StylePanel(Panel p, string key)
        {
            // A matching panel is shown by removing the inline display style rather than by
            // setting it to block.
            if (key == p.CssClass)
            {
                p.Attributes.CssStyle.Remove("display");
            }
            else
            {
                p.Attributes.CssStyle.Add("display", "none");
            }
        }

        private bool SecurePanel(Panel p, bool isEnabled, bool isFirst)
        {
            // The tab is found by Value, so each tab's Value must equal its panel's CssClass.
            var tabProgram = tabNav.FindTabByValue(p.CssClass);
            p.Visible = isEnabled;
            tabProgram.Visible = isEnabled;
            if (isEnabled)
            {
                if (isFirst)
                {
                    tabProgram.Selected = true;
                    isFirst = false;

                    hdnTabClass.Value = p.CssClass;
                }
                else
                {
                    // Later enabled panels are still rendered, but hidden by inline style until
                    // their tab is chosen.
                    p.Attributes.CssStyle.Add("display", "none");
                }
            }

            // Returns false once any panel has taken the selection, so later panels are not
            // selected.
            return isFirst;
        }
        #endregion

        private string GetBaseURL()
        {
            // Adds the trailing slash that the URL templates expect before "blade/".
            return FlowFunctions.GetBaseURL + '/';
        }

        /// <summary>
        /// Builds the bold "All" entry that the list fillers insert at index 0.
        /// </summary>
        private RadComboBoxItem AllItem(string value = "0", string text = "All")
        {
            return new RadComboBoxItem(text, value)
            {
                Font =
                {
                    Bold = true
                }
            };
        }

        private void ResetRadList(RadComboBox list)
        {
            list.Items.Clear();
            list.ClearSelection();
            list.Text = "";
        }

        #region LoadControls

        /// <summary>
        /// Fills only the visible panels, so hidden features cost no data lookups.
        /// </summary>
        protected void LoadControls()
        {
            if (panelAsRun.Visible) {
                LoadAsRunControls();
            }
            if (panelPrograms.Visible) {
            LoadProgramsControls();
            }
            if (panelClient.Visible) {
                LoadClientControls();
            }
        }

        #region AsRun
        protected void LoadAsRunControls()
        {
            var chanDAO = new ChannelDAO();
            // The channel list's All item has the value "all"; the other lists use "", which
            // BuildParam drops from the URL.
            UpdateSelectionList(listAsRunChannel, chanDAO.GetChannelList(FlowUser.CurrentUserHubId), "Name", "Name", "all");
 
            var client = new ClientDAO();
            // Clients without a Code are left out, because Code is the item value sent as
            // clientId.
            UpdateSelectionList(listAsRunClients, client.GetClients(false).Where(c => !string.IsNullOrWhiteSpace(c.Code)).ToList(), "Name", "Code");

            var prog = new ProgramDAO();
            UpdateSelectionList(listAsRunPrograms, prog.GetProgramDropList(false), "Name", "Id");

            var asrundao = new AsRunDAO();
            // Starts with the clip list for zero ids, the same ids UpdateOnSelection uses when
            // nothing is selected.
            UpdateSelectionList(listAsRunClips, asrundao.GetClipNames(0, 0, 0));
            
            txtAsRunQuery.Text = "";
            // The button runs the client-side OpenLink script with the query textbox id and
            // returns false, so clicking it does not post back.
            btnAsRun.OnClientClick = String.Format(@"OpenLink(this, ""{0}""); return false;", txtAsRunQuery.ClientID);
        }

        protected void UpdateAsRunQuery()
        {
            string format = listAsRunFormat.SelectedValue;
            // With no selected item the channel falls back to "all"; an empty selected value
            // clears the query below.
            string channel = (listAsRunChannel.SelectedItem != null) ? listAsRunChannel.SelectedItem.Value : "all";
            string client = (listAsRunClients.SelectedItem != null) ? listAsRunClients.SelectedItem.Value : "";
            string program = (listAsRunPrograms.SelectedItem != null) ? listAsRunPrograms.SelectedItem.Value : "";
            string clip = (listAsRunClips.SelectedItem != null) ? listAsRunClips.SelectedItem.Value : "";

            if (String.IsNullOrEmpty(channel)) {
                txtAsRunQuery.Text = "";
                return;
            }

            var csvQuery = GetCsvQueryString2(format, chkShowCsvHeaders.Checked, listCsvSeparator.SelectedValue, txtCsvCustomSeparator.Text);
            // Example: channel "all", client "C1", no program or clip gives
            // base/blade/reports/asrun/<start>/<end>/<format><csv><extras>/?channel=all&clientId=C1.
            txtAsRunQuery.Text = string.Format("{0}blade/reports/asrun/{1}/{2}{3}{4}{5}"
                                , GetBaseURL()
                                , GetDateParams2()
                                , format
                                , csvQuery
                                , GetExtras2(IsFormatCSV(format))
                                , BuildParam("channel", channel, "/?")
                                    + BuildParam("clientId", client)
                                    + BuildParam("programId", program)
                                    + BuildParam("clip", clip));
        }

        protected void AsRunOption_Changed(object sender, EventArgs e)
        {
            UpdateAsRunQuery();
        }

        /// <summary>
        /// Rebuilds the clip list from the current channel, client and program; an unknown channel
        /// name or client code gives id 0, and an empty program gives 0.
        /// </summary>
        protected void UpdateOnSelection(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            var clientDAO = new ClientDAO();
            var channelDAO = new ChannelDAO();

            var channel = channelDAO.GetChannel(listAsRunChannel.Text);
            var channelId = channel == null ? 0 : channel.Id;

            var clientCode = listAsRunClients.SelectedValue;
            var clientId = 0;
            clientId = (clientDAO.GetClient(clientCode) ?? new Client()).Id;

            var programId = String.IsNullOrEmpty(listAsRunPrograms.SelectedValue) ? 0 : Convert.ToInt32(listAsRunPrograms.SelectedValue);
            ResetRadList(listAsRunClips);

            var asRunDAO = new AsRunDAO();
            var clipList = asRunDAO.GetClipNames(channelId, clientId, programId);
            listAsRunClips.DataSource = clipList;
            listAsRunClips.DataBind();
            // The All item is added only when there is more than one clip to choose from.
            if (clipList.Count > 1) {
                listAsRunClips.Items.Insert(0, AllItem("", "All"));
            }
        }
        #endregion

        #region Programs
        protected void LoadProgramsControls()
        {
            // The channel list is bound by hand here with Id values, and its All item has the
            // value "0".
            ResetRadList(listProgramsChannel);
            txtProgramsQuery.Text = "";

            var channel = new ChannelDAO();
            listProgramsChannel.DataTextField = "Name";
            listProgramsChannel.DataValueField = "Id";
            listProgramsChannel.DataSource = channel.GetChannelList(FlowUser.CurrentUserHubId);
            listProgramsChannel.DataBind();
            listProgramsChannel.Items.Insert(0, AllItem("0", "All"));

            btnPrograms.OnClientClick = String.Format(@"OpenLink(this, ""{0}""); return false;", txtProgramsQuery.ClientID);
        }

        protected void UpdateProgramsQuery()
        {
            string format = listProgramsFormat.SelectedValue;
            // The URL carries the encoded channel name (item Text), not its Id, so picking All
            // puts the text "All" in the path.
            string channel = (listProgramsChannel.SelectedItem != null) ? InputHelper.EncodeInput(listProgramsChannel.SelectedItem.Text) : "all";
            if (String.IsNullOrEmpty(channel)) {
                txtProgramsQuery.Text = "";
                return;
            }

            // Both dates are encoded from the pickers, with "today" and "1day" passed as the third
            // argument, as in GetDateParams2.
            string startDate = InputHelper.EncodeDate(pick_StartDate.SelectedDate, pick_StartTime.SelectedTime, "today");
            string endDate = InputHelper.EncodeDate(pick_EndDate.SelectedDate, pick_EndTime.SelectedTime, "1day");

            // "now" or "next" replaces the picked start date; any other value keeps it.
            switch (listProgramsStart.SelectedValue)
            {
                case "now":
                    startDate = "now";
                    break;
                case "next":
                    startDate = "next";
                    break;
            }
            // In count mode the end segment becomes the count, so 5 gives <start>/5; an empty
            // count keeps the encoded end date.
            if (radioProgramsEndCount.Checked) {
                if (numProgramShowCount.Value != null) {
                    endDate = numProgramShowCount.Value.ToString();
                }
            }

            // Build ?timeAdjust=
            string timeAdjust = "";
            // A Channel instance is used only to format the hour and minute offset through
            // TimeAdjustString; an empty box counts as 0.
            if (txtHours.Value != null || txtMins.Value != null)
            {
                // tempoarily create channel object to build string
                var chan = new Channel();
                chan.TimeAdjustHour = (txtHours.Value == null) ? 0 : Convert.ToInt32(txtHours.Value.Value);
                chan.TimeAdjustMinute = (txtMins.Value == null) ? 0 : Convert.ToInt32(txtMins.Value.Value);
                timeAdjust = chan.TimeAdjustString;
            }
            // The parameter is added only when the formatted offset is not blank.
            if (!String.IsNullOrWhiteSpace(timeAdjust))
            {
                timeAdjust = string.Format("?{0}=", "timeAdjust") + timeAdjust;
            }

            // query will look like : <startDate>/<endDate>?timeAdjust=+00:15
            var dates = string.Format("{0}/{1}", startDate, endDate);
            var csvQuery = GetCsvQueryString2(format, chkShowCsvHeaders.Checked, listCsvSeparator.SelectedValue, txtCsvCustomSeparator.Text);
            // Example:
            // base/blade/schedule/programs/News/<start>/<end>/<format><csv><extras>?timeAdjust=<offset>.
            txtProgramsQuery.Text = string.Format("{0}blade/schedule/programs/{1}/{2}/{3}{4}{5}{6}"
                                        , GetBaseURL()
                                        , channel
                                        , dates
                                        , format
                                        , csvQuery
                                        , GetExtras2(IsFormatCSV(format))
                                        , timeAdjust);
        }

        protected void ProgramsOption_Changed(object sender, EventArgs e)
        {
            UpdateProgramsQuery();
        }
        #endregion

        #region Clients
        protected void LoadClientControls()
        {
            txtClientQuery.Text = "";
            btnClientTest.OnClientClick = String.Format(@"OpenLink(this, ""{0}""); return false;", txtClientQuery.ClientID);
        }

        protected void UpdateClientQuery()
        {
            string format = listClientFormat.SelectedValue;
            string clientState = listClientState.SelectedValue;

            // With no client state selected, no URL is shown.
            if (String.IsNullOrEmpty(clientState))
            {
                txtClientQuery.Text = "";
                return;
            }

            var csvQuery = GetCsvQueryString2(format, chkShowCsvHeaders.Checked, listCsvSeparator.SelectedValue, txtCsvCustomSeparator.Text);
            // Client URLs have no date segments: base/blade/clients/<state>/<format><csv><extras>.
            txtClientQuery.Text = string.Format("{0}blade/clients/{1}/{2}{3}{4}"
                                , GetBaseURL()
                                , clientState
                                , format
                                , csvQuery
                                , GetExtras2(IsFormatCSV(format)));
        }

        protected void ClientOption_Changed(object sender, EventArgs e)
        {
            UpdateClientQuery();
        }
        #endregion

        protected bool IsFormatCSV(string format)
        {
            // Comparison ignores case, so "csv" and "CSV" both match.
            return (String.Compare(format, "CSV", true) == 0);
        }

        protected bool IsCsvCustom(string csvType)
        {
            return (String.Compare(csvType, "custom", true) == 0);
        }

        /// <summary>
        /// Query-string form of the CSV options; it returns "" unless format is exactly "csv". With
        /// headers on and "bar" it gives "&amp;csv_headers=true&amp;csv_separator=|".
        /// </summary>
        protected string GetCsvQueryString(string format, bool showHeaders, string separatorType, string customSeparator)
        {
            var result = "";

            // query will look like : csv_headers=true&csv_separator=,
            if (format == "csv") {
                result = string.Format("&csv_headers={0}", showHeaders ? "true" : "false");

                var separator = ",";
                switch (separatorType.ToLower())
                {
                    case "comma": break;
                    case "bar": separator = "|"; break;
                    case "tab": separator = separatorType.ToLower(); break;
                    case "custom": separator = customSeparator; break;
                    default: separator = ","; break;
                }
                result += string.Format("&csv_separator={0}", separator);
            }

            return result;
        }

        protected string GetDateParams()
        {
            // Adds date parameters only when a start date or start time is picked, and then always
            // adds both startDate and endDate.
            if (pick_StartDate.SelectedDate != null || pick_StartTime.SelectedTime != null) {
                return string.Format("&startDate={0}", InputHelper.EncodeDate(pick_StartDate.SelectedDate, pick_StartTime.SelectedTime, null))
                        + string.Format("&endDate={0}", InputHelper.EncodeDate(pick_EndDate.SelectedDate, pick_EndTime.SelectedTime, null));
            }

            return "";
        }

        protected string GetDateParams2()
        {
            // Always returns two path segments, <start>/<end>, with "today" and "1day" passed for
            // the start and end.
            return string.Format("{0}/{1}", InputHelper.EncodeDate(pick_StartDate.SelectedDate, pick_StartTime.SelectedTime, "today")
                                            , InputHelper.EncodeDate(pick_EndDate.SelectedDate, pick_EndTime.SelectedTime, "1day"));
        }

        private string BuildParam(string paramName, string param, string op = "&")
        {
            // Empty or null values produce nothing; otherwise the op prefix starts the pair, so
            // BuildParam("clip", "x") gives "&clip=" followed by x encoded.
            return !String.IsNullOrEmpty(param) ? string.Format(@"{0}{1}={2}", op, paramName, InputHelper.EncodeInput(param)) : string.Empty;
        }

        /// <summary>
        /// Query-string form of the extras; "&amp;pretty=false" is added only for non-CSV output
        /// when formatting is off.
        /// </summary>
        protected string GetExtras(bool isCsv)
        {
            var v = "";

            if (chkTimestamps.Checked) {
                v += "&timestamp=true";
            }
            if (!chkFormatting.Checked && !isCsv) {
                v += "&pretty=false";
            }
            if (!chkNewlines.Checked) {
                v += "&newline=false";
            }
            return v;
        }
        #endregion

        #region MyRegion
        /// <summary>
        /// Text and value fields are changed only when given, so a null keeps the list's earlier
        /// setting; the All item always goes first.
        /// </summary>
        private void UpdateSelectionList<T>(RadComboBox list, List<T> dataSource, string textField = null, string valueField = null, string allItemValue = "")
        {
            ResetRadList(list);
            if (!String.IsNullOrEmpty(textField)) {
                list.DataTextField = textField;
            }
            if (!String.IsNullOrEmpty(valueField)) {
                list.DataValueField = valueField;
            }
            list.DataSource = dataSource;
            list.DataBind();
            list.Items.Insert(0, AllItem(allItemValue, "All"));
        }
        #endregion

        /// <summary>
        /// Path form of the CSV options. Headers on with "bar" gives "/header/separator=bar"; comma
        /// gives "/header" alone, because "," is the default and is left out; a custom "|" is also
        /// written as "bar".
        /// </summary>
        protected string GetCsvQueryString2(string format, bool showHeaders, string separatorType, string customSeparator)
        {
            var result = "";

            if (format == "csv")
            {
                result = showHeaders ? "/header" : "";

                var separator = ",";
                switch (separatorType.ToLower())
                {
                    case "comma": break;
                    case "bar":
                    case "tab":
                        separator = separatorType.ToLower();
                        break;
                    case "custom":
                        separator = customSeparator;
                        break;
                    default: separator = ","; break;
                }
                if (separator == "|")
                {
                    separator = "bar";
                }
                if (separator != ",")
                {
                    result += string.Format("/{0}={1}", "separator", separator);
                }
            }

            return result;
        }

        /// <summary>
        /// Path flags in a fixed order: timestamps, formatting and newlines off give
        /// "/timestamp/pretty/nonewline".
        /// </summary>
        protected string GetExtras2(bool isCsv)
        {
            var v = "";

            if (chkTimestamps.Checked) {
                v += "/timestamp";
            }
            if (chkFormatting.Checked) {
                v += "/pretty";
            }
            if (!chkNewlines.Checked) {
                v += "/nonewline";
            }
            if (chkOdbcDates.Checked) {
                v += "/odbc-dates";
            }
            return v;
        }
    }
}
