/*
 * Manages a client grid with activate/deactivate toggles and Excel, Word, CSV and PDF export.
 * Page_Load sets viewOnly from the security check and hides editing controls when it is true.
 * RadGrid1_ItemDataBound gives each row's ImageButton a command name and the client id, and
 * RadGrid1_ItemCommand turns those commands into ClientDAO saves that flip the Deleted flag.
 * Export commands go through ConfigureExport, which sets isPdfExport and loads the report
 * stylesheet into reportCss. While the grid is exporting, RadGridReport_ItemCreated styles each
 * item with that stylesheet, and ShowActiveInd checks isPdfExport to pick how the active mark is
 * drawn.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Telerik.Web.UI.Calendar;
using Flow.Common;
using Flow.Common.CssReader;
using Flow.FlowCode;

namespace Flow
{
    public partial class flow_clientManagement : System.Web.UI.Page
    {
        // Specific for PDF rendering on export
        bool isPdfExport;
        /// <summary>
        /// Filled by ConfigureExport in the same request and passed unchanged to
        /// FlowReport.StyleGridItemForExport; it stays null if no export command ran or the reader
        /// constructor threw.
        /// </summary>
        BasicReader reportCss;

        /// <summary>
        /// Stays true unless the INFADM check in Page_Load passes; activate and deactivate commands
        /// are ignored while it is set.
        /// </summary>
        private bool viewOnly = true;

        private static String imgNameOn = "images/icons/display_on.png";
        private static String imgNameOff = "images/icons/display_off.png";

        protected void Page_Load(object sender, System.EventArgs e)
        {
            viewOnly = !UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");

            TalmeviaHelper.SetTitle("Client Management", Page);
            RadGrid1.MasterTableView.OverrideDataSourceControlSorting = true;

            // Runs on postbacks too, so the edit column and add button stay hidden for read-only
            // users.
            if (viewOnly)
            {
                SetupViewOnly();
            }
        }

        /// <summary>
        /// Hides the edit column and the add-new button; ConfigureExport also calls it so these
        /// controls are left out of exported output.
        /// </summary>
        protected void SetupViewOnly()
        {
            RadGrid1.Columns.FindByUniqueName("EditColumn").Visible = false;
            RadGrid1.MasterTableView.CommandItemSettings.ShowAddNewRecordButton = false;
        }

        protected void RadGrid1_ItemCommand(object source, GridCommandEventArgs e)
        {
            // Export commands are handled first and then fall through, since none of them matches
            // the status cases below.
            if (e.CommandName == RadGrid.ExportToExcelCommandName
                || e.CommandName == RadGrid.ExportToWordCommandName
                || e.CommandName == RadGrid.ExportToCsvCommandName
                || e.CommandName == RadGrid.ExportToPdfCommandName)
            {
                ConfigureExport(e.CommandName);
            }

            // A posted status command from a read-only user does nothing; on the client their
            // buttons already return false.
            if (!viewOnly)
            {
                int itemId;
                ClientDAO clientDao = new ClientDAO();
                Client item, undeletedItem;
                switch (e.CommandName)
                {
                    case "ClientActivate":
                        try
                        {
                            // The id comes from the CommandArgument set on the button in
                            // ItemDataBound.
                            itemId = Convert.ToInt32(e.CommandArgument);
                            undeletedItem = clientDao.GetClient(itemId);
                            undeletedItem.Deleted = false;
                            // If SaveClient returns false, an alert is shown and the grid still
                            // rebinds; if it throws, the rebind is skipped and the exception
                            // message is shown.
                            if (!clientDao.SaveClient(undeletedItem))
                            {
                                ShowErrorMessage("Failed trying to activate the client.");
                            }

                            RadGrid1.Rebind();
                        }
                        catch (Exception err)
                        {
                            ShowErrorMessage(err.Message);
                        }

                        break;

                    case "ClientDeActivate":
                        try
                        {
                            itemId = Convert.ToInt32(e.CommandArgument);
                            item = clientDao.GetClient(itemId);
                            // Deactivating only sets Deleted on the same record; the client is not
                            // removed.
                            item.Deleted = true;
                            if (!clientDao.SaveClient(item))
                            {
                                ShowErrorMessage("Failed trying to deactivate the client.");
                            }

                            RadGrid1.Rebind();
                        }
                        catch (Exception err)
                        {
                            ShowErrorMessage(err.Message);
                        }

                        break;
                }
            }
        }

        // For grid display
        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = e.Item as GridDataItem;
                Client client = e.Item.DataItem as Client;
                // Backslashes, single quotes and line breaks are backslash-escaped because the name
                // goes inside single-quoted JavaScript strings below. For example, O'Neil becomes
                // O\'Neil.
                string clientDisplay = client.Name.Replace("\\", "\\\\").Replace("'", "\\'")
                    .Replace("\r", "\\r").Replace("\n", "\\n")
                    .Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
                ImageButton btn = item["ActiveColumn"].Controls[0] as ImageButton;

                // Active decides both the icon and the command sent on click: an active client's
                // button sends ClientDeActivate, and an inactive one's sends ClientActivate.
                if (client.Active)
                {
                    btn.ImageUrl = imgNameOn;
                    btn.CommandName = "ClientDeActivate";
                    btn.CommandArgument = client.Id.ToString();
                    btn.AlternateText = "Active";

                    // Read-only users get an alert followed by return false, so no postback
                    // happens; other users get a confirm whose answer decides whether the postback
                    // goes ahead.
                    if (viewOnly)
                    {
                        btn.OnClientClick = String.Format("alert('The {0} client is active.'); return false;", clientDisplay);
                    }
                    else
                    {
                        btn.OnClientClick = String.Format("return confirm('Are you sure you want to deactivate the {0} client?');", clientDisplay);
                    }
                }
                else
                {
                    btn.ImageUrl = imgNameOff;
                    btn.CommandName = "ClientActivate";
                    btn.CommandArgument = client.Id.ToString();
                    btn.AlternateText = "Inactive";

                    if (viewOnly)
                    {
                        btn.OnClientClick = String.Format("alert('The {0} client is inactive.'); return false;", clientDisplay);
                    }
                    else
                    {
                        btn.OnClientClick = String.Format("return confirm('Are you sure you want the {0} client to be active?');", clientDisplay);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the exception handled so the grid does not rethrow it, and shows the inner message
        /// if there is one, otherwise the outer one.
        /// </summary>
        protected void RadGrid1_ItemUpdated(object source, GridUpdatedEventArgs e)
        {
            if (e.Exception != null)
            {
                e.ExceptionHandled = true;
                ShowErrorMessage(e.Exception.InnerException != null ? e.Exception.InnerException.Message : e.Exception.Message);
            }
        }

        protected void RadGrid1_ItemInserted(object source, GridInsertedEventArgs e)
        {
            if (e.Exception != null)
            {
                e.ExceptionHandled = true;
                ShowErrorMessage(e.Exception.InnerException != null ? e.Exception.InnerException.Message : e.Exception.Message);
            }
        }

        // Alert for error
        private void ShowErrorMessage(String message)
        {
            // The helper's output is placed between double quotes in a radalert call queued on the
            // AJAX manager.
            message = TalmeviaHelper.CleanErrorTextForUserAlert(message);
            RadAjaxManager1.ResponseScripts.Add(String.Format("window.radalert(\"{0}\")", message));
        }


        // For exporting 
        protected void ConfigureExport(String commandName)
        {
            // PDF is tracked separately because ShowActiveInd draws the check mark differently for
            // it.
            isPdfExport = commandName == RadGrid.ExportToPdfCommandName;
            // The edit column, add button and sort links are removed so they do not reach the
            // exported file.
            SetupViewOnly();
            RadGrid1.AllowSorting = false;

            // Prepare the css for the report

            try
            {
                // A failure here is written to the audit log instead of being shown, and the
                // export still runs; if AddStyleSheet throws, reportCss holds a reader without
                // that sheet.
                reportCss = new BasicReader();
                reportCss.AddStyleSheet("Extras", Server.MapPath("Styles\\smc_extras_flow.css"));
            }
            catch (Exception ex)
            {
                // The exception's source, message and inner message are HTML-encoded before going
                // into the audit text.
                AuditHelper.AddEntry(AuditHelper.AuditClass.Error, AuditHelper.AuditType.ERR,
                            String.Format("Stylesheet retrieval error: {0}:{1} Inner Exception={2}",
                                        Server.HtmlEncode(ex.Source),
                                        Server.HtmlEncode(ex.Message),
                                        ex.InnerException != null ? Server.HtmlEncode(ex.InnerException.Message) : String.Empty),
                            0);
            }
        }

        /// <summary>
        /// Before PDF output, caching is made private and all pages are exported as data only,
        /// under a title with the current date and time.
        /// </summary>
        protected void RadGrid1_GridPDFExporting(object source, GridPdfExportingArgs e)
        {
            RadGrid1.Page.Response.Cache.SetCacheability(HttpCacheability.Private);
            RadGrid1.ExportSettings.IgnorePaging = true;
            RadGrid1.ExportSettings.ExportOnlyData = true;
            RadGrid1.ExportSettings.Pdf.PageTitle = "Client List as of " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
        }

        // For custom rendering on the pdf export
        public String ShowActiveInd(object activeInd)
        {
            // Returns a check mark for a true value and a non-breaking space otherwise, including
            // for null. In a PDF the mark is drawn in the Wingdings font; elsewhere the &#10004;
            // entity is used.
            if (Convert.ToBoolean(activeInd))
            {
                return isPdfExport ? "<span style=\"font-family: Wingdings\">&#xFC;</span>" : "&#10004;";
            }
            else
            {
                return "&nbsp;";
            }
        }

        /// <summary>
        /// Runs as each grid item is created. During export, every item is styled with reportCss
        /// and the command row's buttons are hidden.
        /// </summary>
        protected void RadGridReport_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (RadGrid1.IsExporting)
            {
                FlowReport.StyleGridItemForExport(e.Item, reportCss);

                // The PDF, Excel, Word and add buttons are hidden in the exported command row.
                if ((e.Item is GridCommandItem))
                {
                    GridCommandItem commandItem = (GridCommandItem)e.Item;
                    commandItem.FindControl("ExportToPdfButton").Visible = false;
                    commandItem.FindControl("ExportToExcelButton").Visible = false;
                    commandItem.FindControl("ExportToWordButton").Visible = false;
                    commandItem.FindControl("btnAddNewClient").Visible = false;
                    e.Item.PrepareItemStyle();
                }
            }

            // Every command row, exported or not, gets the report title stamped with the current
            // date and time.
            if ((e.Item is GridCommandItem))
            {
                GridCommandItem commandItem = (GridCommandItem)e.Item;
                SetReportTitle(commandItem);
            }

            // A row opened for edit or insert puts focus on the code field.
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem editableItem = (GridEditableItem)e.Item;
                TextBox code = (TextBox)editableItem.FindControl("txtCode");
                code.Focus();
            }
        }

        /// <summary>
        /// Does nothing when the command template has no lbl_reportName label.
        /// </summary>
        protected void SetReportTitle(GridCommandItem commandItem)
        {
            Label reportLabel = (Label)commandItem.FindControl("lbl_reportName");
            if (reportLabel != null)
            {
                reportLabel.Text = "Client List <br /> " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
            }
        }
    }
}
