/*
 * An ASP.NET Web Forms page where a signed-in user picks a report type and a date range, then
 * views the result in a Telerik RadGrid that can export to PDF, Excel, Word or CSV. On the first
 * request, Page_Init takes the range and report type from the query string, either from a preset
 * range or from explicit dates. Page_Load then calls GetReportParameters, which lets the pickers
 * and dropdown override those values, clamps the dates and builds the FlowReport in rep. The
 * grid's columns and NeedDataSource query both come from rep, startDate, endDate and the
 * ViewState-held FilterUserId. Export commands set per-request flags that ItemCreated and the
 * grid's PreRender read to restyle items, hide the export buttons and strip markup for CSV.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Flow.Common;
using Flow.Common.CssReader;
using Flow.Data;
using Flow.FlowCode;
using Telerik.Web.UI;
using Telerik.Web.UI.Calendar;

namespace Flow
{
    public partial class flow_reports : Page
    {

        // Internal globals
        private DateTime minDate = new DateTime(2000, 1, 1); // Minimum start/end date (NOTE: strictly to avoid database problems)
        /// <summary>
        /// These are plain fields, not ViewState, so on a postback they start at DateTime.MinValue
        /// until GetReportParameters copies the picker values in.
        /// </summary>
        private DateTime startDate;
        private DateTime endDate;
        /// <summary>
        /// Holds either "code:subcode" (for example "AUD:SYS") or a single code such as "ASRUN",
        /// matching the dropdown values; GetReportParameters splits it on ':'.
        /// </summary>
        private string reportType;
        /// <summary>
        /// Rebuilt on every request in GetReportParameters; the column builder, data source, labels
        /// and export titles all read it.
        /// </summary>
        private FlowReport rep;
        /// <summary>
        /// Set only when a query-string date fails to parse; Page_PreRender marks the matching
        /// validator invalid whenever its message is non-empty.
        /// </summary>
        private string errorMsgStartDate = String.Empty;
        private string errorMsgEndDate = String.Empty;
        private string presetTimeRange;
        /// <summary>
        /// Per-request flags set by the grid's export events and read later in ItemCreated and
        /// RadGridReport_PreRender; isCSVExport is set only alongside isExport.
        /// </summary>
        bool isExport;
        bool isCSVExport;
        /// <summary>
        /// Stylesheet passed to FlowReport.StyleGridItemForExport when items are styled for export;
        /// loaded in Page_Init.
        /// </summary>
        BasicReader reportCss;
        /// <summary>
        /// Kept in ViewState so it survives postbacks. The getter unboxes straight to int, so it
        /// must be set first; Page_Load does this on the first request, using 0 when no user filter
        /// applies.
        /// </summary>
        protected int FilterUserId
        {
            get
            {
                return (int) ViewState["ReportFilterUserId"];
            }
            set
            {
                ViewState["ReportFilterUserId"] = value;
            }
        }

        protected void Page_Init(object sender, EventArgs e)
        {

            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "ALLUSR");
            TalmeviaHelper.SetTitle("System Reports", this.Page);

            // Resets the per-request state; on a postback these stay empty, and the values come
            // from the page controls instead.
            reportType = "";
            errorMsgEndDate = "";
            errorMsgStartDate = "";

            if (!IsPostBack)
            {

                // A preset range takes precedence, and StartDt/EndDt are used only when both are
                // present; if only one of them is given, neither is read.
                if (Request.QueryString["ptrange"] != null)
                {
                    presetTimeRange = Request.QueryString["ptrange"].ToString();
                    // For example ptrange=M:1 yields the first of the previous month at 00:00
                    // through its last day at 23:59.
                    dateFromPTR(presetTimeRange, ref startDate, ref endDate);
                }
                else if (Request.QueryString["StartDt"] != null && Request.QueryString["EndDt"] != null)
                {
                    string s = Request.QueryString["StartDt"];
                    s = Server.UrlDecode(s);
                    try
                    {
                        // If parsing fails, the start falls back to today at 00:00, and a message
                        // is recorded for the validator, with both values HTML-encoded because the
                        // message is shown on the page.
                        startDate = Convert.ToDateTime(s);
                    }
                    catch
                    {
                        startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
                        errorMsgStartDate = String.Format("Start date {0} is invalid; using {1} instead.", Server.HtmlEncode(s), Server.HtmlEncode(startDate.ToShortDateString()));
                    }

                    s = Request.QueryString["EndDt"];
                    s = Server.UrlDecode(s);
                    // An EndDt of "0" means tomorrow's date: ToShortDateString drops the time, so
                    // the parsed end is tomorrow at 00:00, which covers all of today. Both the
                    // formatting and the parse use the current culture.
                    if (s == "0")
                    {
                        DateTime d = DateTime.Now;
                        d = d.AddDays(1);
                        s = d.ToShortDateString();
                    }
                    try
                    {
                        endDate = Convert.ToDateTime(s);
                    }
                    catch
                    {
                        endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 0, 0);
                        errorMsgEndDate = String.Format("End date {0} is invalid; using {1} instead.", Server.HtmlEncode(s), Server.HtmlEncode(endDate.ToShortDateString()));
                    }
                }
                // Catches dates never assigned (no range parameters, or an unknown preset code
                // leaves DateTime.MinValue) as well as parsed dates before 2000, replacing them
                // with today's full-day bounds.
                if (startDate < minDate)
                {
                    startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, 0);
                }
                if (endDate < minDate)
                {
                    endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 0, 0);
                }
                if (Request.QueryString["rtype"] != null)
                {
                    // NOTE: We're checking to verify the type is valid in the fillReportDropDown code
                    reportType = Request.QueryString["rtype"].ToString();
                }
            }
            // A stylesheet failure is logged and not rethrown, so the page still renders; only
            // export styling depends on reportCss.
            try
            {
                this.reportCss = new BasicReader();
                this.reportCss.AddStyleSheet("Extras", Server.MapPath("Styles\\smc_extras_flow.css"));


            }
            catch (Exception ex)
            {
                // log exception
                AuditHelper.AddEntry(AuditHelper.AuditClass.System, AuditHelper.AuditType.ERR, String.Format("Stylesheet retrieval error: {0}:{1} Inner Exception={2}",
                    Server.HtmlEncode(ex.Source),
                    Server.HtmlEncode(ex.Message),
                    Server.HtmlEncode(ex.InnerException != null ? ex.InnerException.Message : String.Empty)),
                    0u);
            }
        }

        /// <summary>
        /// Merges the control values with what Page_Init set, normalises the range and builds rep.
        /// Page_Load calls it first, because every later step reads rep.
        /// </summary>
        protected void GetReportParameters()
        {
            string[] s;

            // On the first request the pickers have no value yet, so the query-string dates stay
            // in use; on a postback the pickers supply both dates.
            if (pick_StartDate.SelectedDate != null)
            {
                startDate = (System.DateTime)pick_StartDate.SelectedDate;
            }
            if (pick_EndDate.SelectedDate != null)
            {
                endDate = (System.DateTime)pick_EndDate.SelectedDate;
            }

            // On the first request the dropdown has not been filled yet (fillReportDropDown runs
            // after this call), so the rtype value from the query string is kept.
            if (drp_reportType.SelectedValue != null)
            {
                if (drp_reportType.SelectedValue != String.Empty)
                {
                    reportType = drp_reportType.SelectedValue;
                }
            }

            // Clamping order matters. With a start of 10 May and an end of 1 May, the end becomes
            // the same instant as the start, giving a zero-length range rather than a reversed
            // one; an end before 2000 also collapses to the start.
            if (startDate < minDate)
            {
                startDate = minDate;
            }
            if (endDate < minDate)
            {
                endDate = startDate;
            }
            if (endDate < startDate)
            {
                endDate = startDate;
            }

            // Set rep
            if (reportType == String.Empty)
            {
                reportType = "[choose report]";
            }

            // Split the report type into its parts
            s = reportType.Split(new char[] { ':' });
            // "AUD:SYS" becomes FlowReport("AUD", "SYS") and "ASRUN" becomes FlowReport("ASRUN",
            // ""); any other part count, such as "a:b:c", uses only the first part.
            if (s.Length == 2)
            {
                rep = new FlowReport(s[0], s[1]);
            }
            else
            {
                rep = new FlowReport(s[0], "");
            }
        }

        /// <summary>
        /// Runs on every request. The parameters are gathered first, and on the first request the
        /// controls are filled from them and the columns are built; a postback keeps the existing
        /// controls.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            GetReportParameters();

            int filteredUserId;
            if (!IsPostBack)
            {
                // u=1 limits the report to the session's user; if the session value does not
                // parse, TryParse leaves 0, the same as no filter.
                if (Request.QueryString["u"] != null && Request.QueryString["u"].ToString() == "1")
                {
                    int.TryParse(Session["uID"].ToString(), out filteredUserId);
                    FilterUserId = filteredUserId;
                }
                else
                {
                    FilterUserId = 0;
                }

                // The dropdown must be filled before setInterfaceReportType can select an option
                // in it.
                fillReportDropDown();
                setInterfaceReportType(reportType);
                setInterfaceStartDate(startDate);
                setInterfaceEndDate(endDate);
                buildGridColumns(false);

                // Helps in hinting user input format
                this.lblStartDateFormat.Text = this.pick_StartDate.DateInput.DateFormat;
                this.lblEndDateFormat.Text = this.pick_EndDate.DateInput.DateFormat;
            }


            // Dynamic calendar handshake
            RadCalendar calendarDynamic = new RadCalendar();
            calendarDynamic.ID = "sharedDynamicCalendar";
            calendarDynamic.EnableMultiSelect = false;
            calendarDynamic.RangeMinDate = this.minDate;
            calendarDynamic.UseColumnHeadersAsSelectors = false;
            calendarDynamic.UseRowHeadersAsSelectors = false;

            this.sharedCalendarPlaceHolder.Controls.Add(calendarDynamic);
            pick_StartDate.SharedCalendar = calendarDynamic;
            pick_EndDate.SharedCalendar = calendarDynamic;
        }

        /// <summary>
        /// Runs late, after postback events, so the labels and validators reflect the final rep and
        /// dates for this request.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            printReportOptions();
            // We can't get to validators in init ... they haven't been created yet.
            CustomValidator_StartDateParam.ErrorMessage = errorMsgStartDate;
            CustomValidator_StartDateParam.IsValid = (errorMsgStartDate == String.Empty);
            CustomValidator_EndDateParam.ErrorMessage = errorMsgEndDate;
            CustomValidator_EndDateParam.IsValid = (errorMsgEndDate == String.Empty);

        }

        /// <summary>
        /// Clears any sort and filter from the previous report, because they name fields that the
        /// new column set may not contain.
        /// </summary>
        protected void buildGridColumns(bool isInitEvent)
        {
            this.RadGridReport.MasterTableView.SortExpressions.Clear();
            this.RadGridReport.MasterTableView.FilterExpression = string.Empty;
            this.RadGridReport.Columns.Clear();

            GridBoundColumn column;
            foreach (ReportColumn repColumn in rep.Columns)
            {
                // DateTime fields get a date column so that filtering and formatting treat them as
                // dates; every other type becomes a plain bound column.
                if (repColumn.Type == typeof(System.DateTime))
                {
                    column = new GridDateTimeColumn();
                }
                else
                {
                    column = new GridBoundColumn();
                }

                // Outside Init, each column is added to the grid before its properties are set,
                // and in Init it is added after. This follows RadGrid's rule for columns created
                // in code, so the settings persist in ViewState.
                if (!isInitEvent)
                {
                    this.RadGridReport.Columns.Add(column);
                }

                column.UniqueName = repColumn.DbName;
                column.DataField = repColumn.DbName;
                column.HeaderText = repColumn.DisplayName;
                column.ItemStyle.Wrap = repColumn.Wrap;
                column.ItemStyle.Width = new Unit(repColumn.Width);
                column.HeaderStyle.Width = new Unit(repColumn.Width);
                column.AllowFiltering = repColumn.AllowFiltering;
                column.FilterControlWidth = new Unit(repColumn.FilterWidth);
                column.FilterDelay = repColumn.FilterDelay;
                column.AutoPostBackOnFilter = true;
                column.HtmlEncode = repColumn.DoHtmlEncode;

                if (isInitEvent)
                {
                    this.RadGridReport.Columns.Add(column);
                }
            }

            // Hide grid if we don't have columns -- likely this will not apply now that we default to a report
            if (rep.Columns.Count == 0)
            {
                this.RadGridReport.Visible = false;
                this.RadGridReport.Enabled = false;
            }
            else
            {
                this.RadGridReport.Visible = true;
                this.RadGridReport.Enabled = true;
            }

        }

        /// <summary>
        /// The grid raises this whenever it needs data, including after each Rebind call in the
        /// handlers below, and it uses the rep, dates and FilterUserId current at that moment.
        /// </summary>
        protected void RadGridReport_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            FlowReportDAO dao = new FlowReportDAO();

            // Load data, we can't bind here because we may not be able to see the page controls (that would error)
            this.RadGridReport.DataSource = dao.RunReport(rep, startDate, endDate, FilterUserId);
        }

        /// <summary>
        /// Only the four export commands set flags; other grid commands leave both flags false for
        /// this request.
        /// </summary>
        protected void RadGridReport_ItemCommand(object source, GridCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "ExportToCsv":
                    isCSVExport = true;
                    isExport = true;
                    break;
                case "ExportToPdf":
                case "ExportToExcel":
                case "ExportToWord":
                    isExport = true;
                    break;
            }
        }

        protected void RadGridReport_GridExporting(object source, GridExportingArgs e)
        {
            // Marks the exported file as privately cacheable so that shared caches do not keep
            // report data.
            RadGridReport.Page.Response.Cache.SetCacheability(HttpCacheability.Private);
            isExport = true;

        }

        protected void RadGridReport_GridPDFExporting(object source, GridPdfExportingArgs e)
        {
            RadGridReport.Page.Response.Cache.SetCacheability(HttpCacheability.Private);

            String dateRangeString = String.Format("{0} {1} - {2} {3}",
                this.startDate.ToLongDateString(), this.startDate.ToLongTimeString(),
                this.endDate.ToLongDateString(), this.endDate.ToLongTimeString());
            isExport = true;
            // IgnorePaging exports every row rather than only the current page, and ExportOnlyData
            // is off so that the command item with its report labels is included.
            this.RadGridReport.ExportSettings.IgnorePaging = true;
            this.RadGridReport.ExportSettings.ExportOnlyData = false;

            this.RadGridReport.ExportSettings.Pdf.PageTitle = String.Format("{0} for {1}", rep.ReportName, dateRangeString);
            this.RadGridReport.ExportSettings.Pdf.AllowCopy = true;


            // Takes the grid's first command item so that the PDF header labels match this run's
            // report and dates.
            GridCommandItem commandItem = (GridCommandItem)(RadGridReport.MasterTableView.GetItems(GridItemType.CommandItem)[0]);
            updateReportTexts(commandItem);
        }

        /// <summary>
        /// Modifies the following items in the command item to reflect the current report and
        /// date ranges: lbl_reportNotes, lbl_reportName, lbl_reportStartDate, lbl_reportEndDate
        /// Call this to have text fields set for this report run and the params used.
        /// </summary>
        protected void updateReportTexts(GridCommandItem commandItem)
        {
            Label resultLabel = (Label)commandItem.FindControl("lbl_reportNotes");
            if (resultLabel != null && this.rep != null)
            {
                resultLabel.Text = this.rep.ReportNotes;
            }

            resultLabel = (Label)commandItem.FindControl("lbl_reportName");
            if (resultLabel != null)
            {
                resultLabel.Text = this.rep.ReportName;
            }

            resultLabel = (Label)commandItem.FindControl("lbl_reportStartDate");
            if (resultLabel != null)
            {
                resultLabel.Text = "Start:" + this.startDate.ToLongDateString() +
                    " " + this.startDate.ToLongTimeString();
            }

            resultLabel = (Label)commandItem.FindControl("lbl_reportEndDate");
            if (resultLabel != null)
            {
                // "&nbsp;" assumes the label renders without encoding, so it shows as a space
                // lining up with "Start:".
                resultLabel.Text = "End:&nbsp;" + this.endDate.ToLongDateString() +
                    " " + this.endDate.ToLongTimeString();
            }


        }



        /// <summary>
        /// Turns a preset "CODE:n" into a full-day-aligned range n units back: D is a day, W a
        /// 7-day block, M a calendar month and Y a calendar year. An unknown code leaves both dates
        /// untouched.
        /// </summary>
        private void dateFromPTR(string PTRIn, ref DateTime startDateIn, ref DateTime endDateIn)
        {
            string[] sParts = PTRIn.ToUpper().Split(new char[] { ':' });
            int iNum = 0;
            DateTime tempDate;
            int iYear = 0;
            int iMonth = 0;
            int iDay = 0;
            int iExtraDays = 0;
            int iDaysInMonth;

            iNum = Convert.ToInt32(sParts[1]);

            switch (sParts[0])
            {
                case "D":
                    // NOTE: We round up to a full day for "yesterday"
                    tempDate = DateTime.Now.AddDays(-1 * iNum);
                    iYear = tempDate.Year;
                    iMonth = tempDate.Month;
                    iDay = tempDate.Day;
                    startDateIn = new System.DateTime(iYear, iMonth, iDay, 0, 0, 0, 0);
                    endDateIn = new System.DateTime(iYear, iMonth, iDay, 23, 59, 0, 0);
                    break;
                case "W":
                    // The start is today minus (n*7 + extra days) at midnight, and the end is 7
                    // days later minus one minute. For example, n=1 with 3 extra days starts 10
                    // days back and ends 4 days back at 23:59.
                    iExtraDays = TalmeviaHelper.DaysUntilSunday(DateTime.Now, nextSunday: false);
                    tempDate = DateTime.Now.AddDays((-1 * ((iNum * 7) + iExtraDays)));
                    iYear = tempDate.Year;
                    iMonth = tempDate.Month;
                    iDay = tempDate.Day;
                    startDateIn = new System.DateTime(iYear, iMonth, iDay, 0, 0, 0, 0);
                    endDateIn = startDateIn.AddDays(7).AddMinutes(-1);
                    break;
                case "M":
                    // Only the month is taken from the shifted date, so M:1 on any day covers the
                    // whole of the previous calendar month, using DaysInMonth for its last day.
                    tempDate = DateTime.Now.AddMonths(-1 * iNum);
                    iYear = tempDate.Year;
                    iMonth = tempDate.Month;
                    iDaysInMonth = DateTime.DaysInMonth(iYear, iMonth);
                    startDateIn = new System.DateTime(iYear, iMonth, 1, 0, 0, 0);
                    endDateIn = new System.DateTime(iYear, iMonth, iDaysInMonth, 23, 59, 0, 0);
                    break;
                case "Y":
                    tempDate = DateTime.Now.AddYears(-1 * iNum);
                    iYear = tempDate.Year;
                    startDateIn = new System.DateTime(iYear, 1, 1, 0, 0, 0, 0);
                    // The Y code covers the calendar year n years back, from 1 January 00:00 to 31
                    // December 23:59.
                    endDateIn = new System.DateTime(iYear, 12, 31, 23, 59, 0, 0);
                    break;
                default:
                    // Do nothing
                    break;
            }
        }

        /// <summary>
        /// Any report type not in the list, whether it throws or selects nothing, ends in the
        /// catch, which marks the required-field validator invalid so the user sees an error.
        /// </summary>
        private void setInterfaceReportType(string reportType)
        {
            try
            {
                // NOTE: SelectValue returns "" upon nonexistent option value
                //       Selected value throws error
                this.drp_reportType.SelectedValue = reportType;
                if (this.drp_reportType.SelectedValue != reportType)
                {
                    throw new Exception("Report type requested could not be found in list of options.");
                }

            }
            catch
            {
                RequiredField_Type.IsValid = false;
            }
        }

        private void setInterfaceEndDate(DateTime endDate)
        {
            this.pick_EndDate.SelectedDate = endDate;
        }

        private void setInterfaceStartDate(DateTime startDate)
        {
            this.pick_StartDate.SelectedDate = startDate;
        }

        /// <summary>
        /// Each value is either "code:subcode" or a single code, the forms GetReportParameters
        /// splits into FlowReport arguments.
        /// </summary>
        protected void fillReportDropDown()
        {
            ArrayList validValues = new ArrayList();

            drp_reportType.Items.Clear();

            // Initial option
            string noSelectValue = "[choose report]";
            ListItem a = new ListItem(noSelectValue, noSelectValue);
            drp_reportType.Items.Add(a);
            validValues.Add(noSelectValue);
            // Setting InitialValue to the placeholder makes the required validator treat "[choose
            // report]" as no selection.
            RequiredField_Type.InitialValue = noSelectValue;
            ListItem a1 = new ListItem("Audit Events", "AUD:AUD");
            drp_reportType.Items.Add(a1);
            validValues.Add("AUD:AUD");

            ListItem a2 = new ListItem("System Events", "AUD:SYS");
            drp_reportType.Items.Add(a2);
            validValues.Add("AUD:SYS");

            ListItem a3 = new ListItem("DMan Events", "AUD:DMN");
            drp_reportType.Items.Add(a3);
            validValues.Add("AUD:DMN");

            ListItem a4 = new ListItem("System Errors", "ERR:ERR");
            drp_reportType.Items.Add(a4);
            validValues.Add("ERR:ERR");

            ListItem a5 = new ListItem("As Run Report", "ASRUN");
            drp_reportType.Items.Add(a5);
            validValues.Add("ASRUN");
        }

        /// <summary>
        /// Called from Page_PreRender; it sets the summary labels, the export file name and a
        /// default PDF title. GridPDFExporting assigns the PDF title as well, including the date
        /// range.
        /// </summary>
        protected void printReportOptions()
        {
            this.lbl_reportType.Text = this.rep.ReportName;
            this.lbl_StartDate.Text = this.startDate.ToLongDateString() +
                " " + this.startDate.ToLongTimeString();
            this.lbl_EndDate.Text = this.endDate.ToLongDateString() +
                " " + this.endDate.ToLongTimeString();

            this.RadGridReport.ExportSettings.FileName =
                String.Format("BL Flow {0} Export", this.rep.ReportName);
            this.RadGridReport.ExportSettings.Pdf.PageTitle =
                String.Format("BL Flow {0}", this.rep.ReportName);


        }

        /// <summary>
        /// By this point Page_Load has already rebuilt rep from the posted dropdown value, so the
        /// columns are rebuilt for the new report before Rebind fetches its data.
        /// </summary>
        protected void reportType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // NOTE: The other two parameters are selected by default, but this could cause problems
            // down the road if those parameters are no longer present on page load
            // NOTE: reportType is captured at postback

            // NOTE: We may need to redraw the columns when report types are changed
            this.buildGridColumns(false);

            // Rebind makes the grid raise NeedDataSource again with the current parameters.
            this.RadGridReport.Rebind();

        }

        protected void filterDate_OnChange(object sender, SelectedDateChangedEventArgs args)
        {
            // NOTE: No need to handle anything here presently, just waiting on update buttons to rebind grid
            this.RadGridReport.Rebind();
        }

        protected void goBtn_OnClick(object sender, EventArgs e)
        {
            // Just rebind the grid
            this.RadGridReport.Rebind();
        }

        /// <summary>
        /// Refreshes the header labels for every render, so they match the final parameters even
        /// after a postback.
        /// </summary>
        protected void RadGridReport_PreRender(object sender, EventArgs e)
        {
            GridCommandItem commandItem;
            String strippedData;

            commandItem = (GridCommandItem)(RadGridReport.MasterTableView.GetItems(GridItemType.CommandItem)[0]);
            updateReportTexts(commandItem);

            if (isExport)
            {
                // Sorting is turned off for exports so that the exported output does not carry
                // sort links.
                RadGridReport.AllowSorting = false;
            }

            if (isCSVExport)
            {

                // A lazy match from '<' to the nearest '>', across newlines, removes tags. For
                // example, "<b>A&amp;B</b>" becomes "A&amp;B", and the HtmlDecode that follows
                // turns it into "A&B" for the CSV.
                Regex rx = new Regex("<(.|\\n)+?>", RegexOptions.IgnoreCase);
                foreach (GridDataItem dataItem in RadGridReport.MasterTableView.Items)
                {
                    foreach(ReportColumn col in rep.Columns)
                    {
                        // Only string-typed report columns are cleaned; date and numeric cells are
                        // left as rendered.
                        if (col.Type == typeof(string))
                        {
                            // NOTE: Use data item selectorRef to obtain data cell
                            strippedData = ((GridEditableItem)dataItem)[col.DbName].Text;
                            // Sanitize HTML tags from the string
                            strippedData = rx.Replace(strippedData, "");
                            // NOTE: While we may have needed to strip tags, we can't have HTML encoded content either
                            strippedData = Server.HtmlDecode(strippedData);
                            // NOTE: Updated exported data
                            ((GridEditableItem)dataItem)[col.DbName].Text = strippedData;
                        }
                    }

                }

            }
        }

        /// <summary>
        /// When an export is running, each item is styled from reportCss and the export buttons are
        /// hidden so that they do not appear in the output. Every command item also gets the
        /// current report texts.
        /// </summary>
        protected void RadGridReport_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (isExport)
            {
                FlowReport.StyleGridItemForExport(e.Item, reportCss);

                if (e.Item is GridCommandItem)
                {
                    GridCommandItem commandItem = (GridCommandItem)e.Item;

                    // Hide the export buttons
                    commandItem.FindControl("ExportToPdfButton").Visible = false;
                    commandItem.FindControl("ExportToExcelButton").Visible = false;
                    commandItem.FindControl("ExportToWordButton").Visible = false;
                    commandItem.FindControl("ExportToCsvButton").Visible = false;

                    e.Item.PrepareItemStyle();
                }
            }

            if (e.Item is GridCommandItem)
            {
                GridCommandItem commandItem = (GridCommandItem)e.Item;
                // rep is assigned only in Page_Load, and the grid can create items earlier in a
                // postback when it rebuilds them from ViewState, so the update waits until rep
                // exists.
                if (this.rep != null)
                {
                    updateReportTexts(commandItem);
                }
            }
        }


    }
}
