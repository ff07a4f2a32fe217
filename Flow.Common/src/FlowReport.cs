/*
 * Describes a report's column layout, display name and notes for a given report type code, and
 * styles Telerik grid rows for export. Construction stores the type and subtype, then setupReport
 * fills the name, notes and column list from the type code; callers attach the queried rows
 * through Data, which this class only holds. The static StyleGridItemForExport does not use any
 * instance state. It is called once per grid item and writes inline CSS, either from a parsed
 * stylesheet reader or from fixed literal values, and it hides the filtering row in both cases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using Flow.Common.CssReader;
using Telerik.Web.UI;

namespace Flow.Common
{
    /// <summary>
    /// Handling for different types of report data sets
    /// </summary>
    public class FlowReport
    {
        /* Fields for this class structure */
        private String reportType;
        /// <summary>
        /// The subtype is stored and exposed, but setupReport reads only reportType, so the subtype
        /// has no effect on the columns built here.
        /// </summary>
        private String reportSubType;
        /// <summary>
        /// Name and notes both start empty, so an unrecognised type code, or a case that sets no
        /// notes such as the audit report, exposes an empty string rather than null.
        /// </summary>
        private String reportName = "";
        private String reportNotes = "";
        /// <summary>
        /// Filled only by setupReport during construction; the capacity of 5 is only a starting
        /// size, and the ASRUN case grows the list to ten entries.
        /// </summary>
        private List<ReportColumn> columns = new List<ReportColumn>(5);
        /* All queried report data go here */
        private DataTable data;

        public FlowReport( String reportTypeGroup, String reportTypeSubGroup)
        {
            reportType = reportTypeGroup;
            reportSubType = reportTypeSubGroup;
            // setupReport must run after reportType is assigned because its switch reads that
            // field; a null or unknown code leaves the name empty and adds no columns.
            setupReport();
        }

        /// <summary>
        /// Type of report this object represents - Referenced in Grid Binding
        /// </summary>
        public String ReportType
        {
            get
            {

                return reportType;
            }

            set
            {

                // Assigning a new type after construction does not rerun setupReport, so the name,
                // notes and columns still describe the type passed to the constructor.
                reportType = value;
            }
        }

        /// <summary>
        /// Sub-Type of report this object represents - Referenced in Grid Binding
        /// </summary>

        public String ReportSubType
        {
            get
            {
                return reportSubType;
            }

            set
            {

                reportSubType = value;
            }
        }

        /// <summary>
        /// Report name - Used in bookmarks
        /// </summary>
        public String ReportName
        {
            get { return reportName; }
        }

        /// <summary>
        /// Report notes - Used in bookmarks
        /// </summary>
        public String ReportNotes
        {
            get { return reportNotes; }
        }

        /// <summary>
        /// Report column definition collection
        /// </summary>
        public List<ReportColumn> Columns
        {
            get { return (this.columns); }
            // Assigning a list replaces the reference, so the columns built by setupReport are
            // dropped; a null assigned here is returned as is by the getter.
            set { this.columns = value; }
        }

        /// <summary>
        /// Report query result - All report data is here
        /// </summary>
        public DataTable Data
        {
            get { return (this.data); }
            // Assigning here only stores the reference; nothing in this class checks the table's
            // columns against the Columns definitions.
            set { this.data = value; }
        }

        /// <summary>
        /// Defines all known report types and their resulting variances
        /// </summary>
        private void setupReport()
        {
            // The switch is an exact, case-sensitive match, so "aud" matches no case and falls to
            // default. Each case adds its columns in list order, which is the order Columns
            // returns them in.
            switch (this.reportType)
            {
                /* Audit Report */
                case "AUD":
                    this.reportName = "Audit Report";
                    // The seven arguments are passed positionally to the ReportColumn constructor;
                    // in every case, the DateTime columns pass false, 0 and false in their last
                    // three positions.
                    this.columns.Add(new ReportColumn("date", "recDate", typeof(DateTime), "150", false, 0, false));
                    this.columns.Add(new ReportColumn("type", "recType", typeof(String), "120", false, 60, true));
                    this.columns.Add(new ReportColumn("user", "userName", typeof(String), "150", false, 100, true));
                    this.columns.Add(new ReportColumn("event", "audEvent", typeof(String), "600", true, 160, false));
                    break;
                /* Error Report */
                case "ERR":
                    this.reportName = "System Errors Report";
                    // The notes hold an HTML anchor rather than plain text, so a consumer that
                    // HTML-encodes ReportNotes will show the tags literally.
                    this.reportNotes = "Please report these errors to <a href=\"mailto:support@helpdesk.example\">support@helpdesk.example</a> for action.";
                    this.columns.Add(new ReportColumn("date", "recDate", typeof(DateTime), "150", false, 0, false));
                    this.columns.Add(new ReportColumn("source", "recType", typeof(String), "150", false, 90, true));
                    this.columns.Add(new ReportColumn("local message", "localmsg", typeof(String), "200", true, 160, true));
                    this.columns.Add(new ReportColumn("error", "errMsg", typeof(String), "450", true, 250, true));
                    break;
                /* Promo As Run Reports */
                case "ASRUN":
                    // ASRUN is the widest layout, with ten columns, and it explicitly resets the
                    // notes to empty.
                    this.reportName = "Promo As Run Report";
                    this.reportNotes = "";
                    this.columns.Add(new ReportColumn("Channel", "channelName", typeof(String), "140", false, 100, true));
                    this.columns.Add(new ReportColumn("Client", "clientName", typeof(String), "140", false, 100, true));
                    this.columns.Add(new ReportColumn("Client ID", "clientCode", typeof(String), "90", false, 40, true));
                    this.columns.Add(new ReportColumn("Title", "title", typeof(String), "200", true, 120, true));
                    this.columns.Add(new ReportColumn("Start time", "startDate", typeof(DateTime), "150", false, 0, false));
                    this.columns.Add(new ReportColumn("End time", "endDate", typeof(DateTime), "150", false, 0, false));
                    // Duration is the one String column that passes false, 0 and false in its last
                    // three positions, matching the DateTime columns rather than the other string
                    // columns.
                    this.columns.Add(new ReportColumn("Duration", "durationSecs", typeof(String), "80", false, 0, false));
                    this.columns.Add(new ReportColumn("Program", "programName", typeof(String), "200", false, 120, true));
                    this.columns.Add(new ReportColumn("Reconcile", "reconkey", typeof(String), "200", false, 120, true));
                    this.columns.Add(new ReportColumn("Status", "status", typeof(String), "200", false, 120, true));
                    break;

                /* As Runs Reports */
                case "ASR":
                    // ASR uses the same report name as ASRUN, so the two codes can be told apart
                    // only through ReportType or their columns, not through ReportName.
                    this.reportName = "Promo As Run Report";
                    this.reportNotes = "";
                    this.columns.Add(new ReportColumn("channel", "name", typeof(String), "150", false, 80, true));
                    this.columns.Add(new ReportColumn("player", "player_name", typeof(String), "150", false, 80, true));
                    this.columns.Add(new ReportColumn("identifier", "identifier", typeof(String), "100", false, 80, true));
                    this.columns.Add(new ReportColumn("descriptor", "descriptor", typeof(String), "200", true, 200, true));
                    this.columns.Add(new ReportColumn("start time", "startTime", typeof(DateTime), "150", false, 0, false));
                    this.columns.Add(new ReportColumn("end time", "endTime", typeof(DateTime), "150", false, 0, false));
                    break;
                // An unrecognised code raises no exception; the report simply has no columns.
                default:
                    break;
            }
        }
        /// <summary>
        /// Method to center text vertically, implicitly in tables
        /// </summary>
        /// <param name="gridItem"></param>
        public static void StyleGridItemForExport( GridItem gridItem, BasicReader reportCss)
        {

            // A null stylesheet reader selects the fixed-literal branch below. Otherwise each
            // style value is looked up by selector and property, with a literal third argument
            // that matches the value the null branch uses.
            if (reportCss != null)
            {

                // Any exception thrown while reading the stylesheet or writing styles is caught
                // and not rethrown, so the export continues. Styles already written before the
                // failure stay on the item.
                try
                {
                    string colcss;
                    if (gridItem is GridHeaderItem)
                    {
                        //HEADER formatting
                        foreach (System.Web.UI.WebControls.TableCell itemCell in ((GridHeaderItem)gridItem).Cells)
                        {
                            // Double quotes in the font-family value are turned into single quotes
                            // because the value ends up inside a double-quoted HTML style
                            // attribute, where a raw double quote would end the attribute early.
                            itemCell.Style["font-family"] = (reportCss.GetValue(".report_header", "font-family", "'Segoe UI Symbol'")).Replace("\"", "'");
                            itemCell.Style["text-align"] = reportCss.GetValue(".report_header", "text-align", "left");
                            itemCell.Style["vertical-align"] = reportCss.GetValue(".report_header", "vertical-align", "top");
                            itemCell.Style["font-size"] = reportCss.GetValue(".report_header", "font-size", "10px");

                        }
                    }
                    // In this branch, items that are neither header items nor data items get no
                    // cell-level font or alignment, unlike the null-stylesheet branch, which
                    // styles the cells of every item passed in.
                    if (gridItem is GridDataItem)
                    {
                        //DATA formatting
                        if (gridItem.ItemType == GridItemType.AlternatingItem)
                        {
                            // Alternating rows read the .report_col_b rule and all other data rows
                            // read .report_col_a, so the striping follows the grid's own Item and
                            // AlternatingItem assignment.
                            colcss = ".report_col_b";
                        }
                        else
                        {
                            colcss = ".report_col_a";
                        }
                        foreach (System.Web.UI.WebControls.TableCell itemCell in ((GridDataItem)gridItem).Cells)
                        {
                            itemCell.Style["font-family"] = (reportCss.GetValue(colcss, "font-family", "'Segoe UI Symbol'")).Replace("\"", "'");
                            itemCell.Style["text-align"] = reportCss.GetValue(colcss, "text-align", "left");
                            itemCell.Style["vertical-align"] = reportCss.GetValue(colcss, "vertical-align", "top");
                            itemCell.Style["font-size"] = reportCss.GetValue(colcss, "font-size", "10px");
                        }
                    }
                    // Row-level colour and padding are set on the item itself, while the loops
                    // above set font and alignment on each cell. The pager gets a fixed white
                    // background that is not read from the stylesheet.
                    switch (gridItem.ItemType)
                    {
                        case GridItemType.AlternatingItem:
                            gridItem.Style["background-color"] = reportCss.GetValue(".report_col_b", "background-color", "#C3E1F0");
                            gridItem.Style["color"] = reportCss.GetValue(".report_col_b", "color", "#333");
                            gridItem.Style["padding"] = reportCss.GetValue(".report_col_b", "padding", "8px 10px 8px 10px");
                            break;
                        case GridItemType.Item:
                        gridItem.Style["background-color"] = reportCss.GetValue(".report_col_a", "background-color", "#fafafa");
                        gridItem.Style["color"] = reportCss.GetValue(".report_col_a", "color", "#333");
                            gridItem.Style["padding"] = reportCss.GetValue(".report_col_a", "padding", "8px 10px 8px 10px");
                            break;
                        case GridItemType.Header:
                            gridItem.Style["background-color"] = reportCss.GetValue(".report_header", "background-color", "#00ACFE");
                            gridItem.Style["color"] = reportCss.GetValue(".report_header", "color", "#FFF");
                            gridItem.Style["padding"] = reportCss.GetValue(".report_col_a", "padding", "6px 10px 6px 10px");
                            break;
                        case GridItemType.Pager:
                            gridItem.Style["background-color"] = "#ffffff";
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The exception source and message are HTML-encoded before they are put into
                    // the audit text; the AuditHelper instance is not used after it is
                    // constructed.
                    AuditHelper auditBL = new AuditHelper(AuditHelper.AuditClass.Error, AuditHelper.AuditType.ERR, string.Format("Report stylesheet application error: {0}:{1}", HttpUtility.HtmlEncode(ex.Source), HttpUtility.HtmlEncode(ex.Message)), 0);
                }
            }
            else
            {
                // Without a stylesheet, every cell of the item receives the same fixed font and
                // alignment, whatever the item type.
                foreach (System.Web.UI.WebControls.TableCell itemCell in gridItem.Cells)
                {
                    itemCell.Style["font-family"] = "'Segoe UI Symbol'";
                    itemCell.Style["text-align"] = "left";
                    itemCell.Style["vertical-align"] = "top";
                    itemCell.Style["font-size"] = "10px";
                }
                switch (gridItem.ItemType)
                {
                    case GridItemType.AlternatingItem:
                        gridItem.Style["background-color"] = "#C3E1F0";
                        break;
                    case GridItemType.Item:
                        gridItem.Style["background-color"] = "#fafafa";
                        break;
                    case GridItemType.Header:
                        gridItem.Style["background-color"] = "#00ACFE";
                        break;
                    case GridItemType.Pager:
                        gridItem.Style["background-color"] = "#ffffff";
                        break;
                    default:
                        break;
                }
            }
            // This check runs after both branches, including when the stylesheet branch caught an
            // exception, so the filtering row is hidden on every path.
            if (gridItem is GridFilteringItem)
            {
                GridFilteringItem filterHeaderItem = (GridFilteringItem)gridItem;
                filterHeaderItem.Visible = false;
            }
        }
    }
}
