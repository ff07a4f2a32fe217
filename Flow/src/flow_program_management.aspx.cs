/*
 * Shows a Telerik grid of programs fed by ProgramDataSource and lets users with the INFADM right
 * edit, insert and delete them. Page_Init sets IsEditable before Page_Load and the grid handlers
 * read it, so hidden buttons and server-side checks agree. Updates and inserts read the edit form
 * into a Hashtable and pass a Program to ProgramDAO; failures go to an alert through
 * RadAjaxManager1 instead of being rethrown. On insert, any tag list found in the session under
 * NewTagsSession is saved against the new program id and the session entry is then removed. An
 * "id" querystring opens that program's page and its edit form on first load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Web.UI;
using Flow.FlowCode;
using Flow.Common;
using Flow.FlowCode.Tag;
using Telerik.Web.UI.GridExcelBuilder;
using System.Web.UI.WebControls;


namespace Flow
{
    public partial class flow_program_management : System.Web.UI.Page
    {
        private bool IsEditable = false;
        public bool UseTags = false;

        /// <summary>
        /// This instance field reads the static TagTable declared below it. Static fields are
        /// initialised before any instance field, so the key always uses Program.
        /// </summary>
        private string NewTagsSession = String.Format("Add_{0}_NewTags", TagTable);
        private static TagValueDAO.SupportedTable TagTable = TagValueDAO.SupportedTable.Program;


        protected void Page_Init(object sender, EventArgs e)
        {
            // The security check also decides edit rights; every mutating handler later reads
            // IsEditable.
            IsEditable = UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");
            TalmeviaHelper.SetTitle("Program Management", this.Page);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Fields are rebuilt on each request, so UseTags is read again on every load and
            // postback.
            UseTags = TagDAO.Enabled;
            // Tells the grid to sort its own data rather than hand sorting to the data source
            // control, which lets RadGrid1_SortCommand apply its own sort expressions.
            RadGrid1.MasterTableView.OverrideDataSourceControlSorting = true;
            if (!IsPostBack)
            {                
                // Done only on first load so a tag list built across postbacks for a pending
                // insert is not lost.
                ClearTagSession();

                //Populate the default duration based off the config file
                string defaultduration = Convert.ToString(Flow.FlowCode.ProgramDAO.DefaultDuration);
                // The cast fails if the "duration" column is not an editable column, and
                // DefaultInsertValue takes a string, hence the conversion above.
                var durationColumn = (GridEditableColumn)RadGrid1.MasterTableView.Columns.FindByDataField("duration");
                durationColumn.DefaultInsertValue = defaultduration;

                if (!TagDAO.Enabled)
                    RadGrid1.Columns.FindByUniqueName("Extras").Visible = false;

                // lock the page from users without permissions
                if (!IsEditable)
                {
                    // Hiding these only affects the UI; update, insert and delete still check
                    // IsEditable on the server.
                    RadGrid1.Columns.FindByUniqueName("EditColumn").Visible = false;
                    RadGrid1.Columns.FindByUniqueName("DeleteColumn").Visible = false;
                    RadGrid1.MasterTableView.CommandItemSettings.ShowAddNewRecordButton = false;
                }
            }
        }

        protected void ClearTagSession()
        {
            Session.Remove(NewTagsSession);
        }

        #region Grid Events

        /// <summary>
        /// Intercept the grid databind event, and if the "id" querystring is set, find that entry, and go to it.
        /// This lets other forms of the program (such as grid_programSingle.aspx) open this page and have the
        /// correct program show.
        /// </summary>
        protected void RadGrid1_PreRender(object sender, EventArgs e)
        {
            // check if we're looking for a specific program, then try and find the element to open it to edit
            if (this.Page.IsPostBack != true)
            {
                // Matching happens only on the first, non-postback render, so later paging or
                // editing is not pulled back to this program.
                string id = Request.QueryString["id"];
                if (id != null)
                {
                    int id2 = Convert.ToInt32(id);
                    int index = 0;
                    // Index counts rows in the data source's own order up to the match. If nothing
                    // matches, index ends equal to the list length.
                    var pList = this.ProgramDataSource.Select() as List<Program>;
                    foreach (Program item in pList)
                    {
                        if (item.Id == id2)
                        {
                            break;
                        }
                        index++;
                    }

                    // Moves forward by whole pages. Example: PageSize 10 and the match at index 23
                    // gives 23 / 10 = 2, so page 0 becomes page 2, the third page.
                    this.RadGrid1.CurrentPageIndex = this.RadGrid1.CurrentPageIndex + (index / this.RadGrid1.MasterTableView.PageSize);
                    this.RadGrid1.Rebind();

                    //now that we've swapped the page, find the matching grid item, and open it for editing.
                    bool foundItem = false;
                    // Only rows on the current page are searched, so the page change above must be
                    // bound first.
                    foreach (GridEditableItem item in this.RadGrid1.MasterTableView.Items)
                    {
                        var dataItem = item.DataItem as Program;
                        if (dataItem.Id == id2)
                        {
                            item.Edit = true;
                            foundItem = true;
                            break;
                        }
                    }

                    // A second rebind is needed for the edit form to render; otherwise the grid
                    // goes back to its first page.
                    if (foundItem)
                        this.RadGrid1.MasterTableView.Rebind();
                    else
                    {
                        // edit item for this program wasn't found, revert to open grid
                        RadGrid1.CurrentPageIndex = 0;
                        RadGrid1.Rebind();
                    }
                }
            }
        }

        /// <summary>
        /// Sets focus to the name, as well as sets the "inc/dec container" to 0 so that tab wont go on it.
        /// </summary>
        protected void RadGrid1_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                var item = (GridEditableItem)e.Item;
                var txtbox = (RadNumericTextBox)item.FindControl("txt_duration");
                // A tabindex of -1 drops the spin buttons from keyboard tab order, so Tab moves
                // from field to field.
                txtbox.ButtonDownContainer.Attributes["tabindex"] = "-1";
                txtbox.ButtonUpContainer.Attributes["tabindex"] = "-1";

                var t = (TextBox)item.FindControl("txt_name");
                t.Focus();
            }
        }

        /// <summary>
        /// Any extra databound calls on the form (primarily, Tags data) should go here
        /// </summary>
        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem item = (e.Item as GridEditableItem);

                //If Insert, we need 0 (as we pass that to the DAO, but actual for the control)
                bool isInsert = e.Item is GridEditFormInsertItem || e.Item is GridDataInsertItem;
                // An insert row has no Program behind it, so 0 stands in as the id passed to the
                // tag editor script.
                int itemid = isInsert ? 0 : (item.DataItem as Program).Id;

                var bodyDynamics = item.FindControl("bodyDynamics");
                bodyDynamics.Visible = UseTags;

                if (UseTags && (bodyDynamics != null))
                {
                    // configure the link to open tags
                    ImageButton btnEdit = bodyDynamics.FindControl("btnEditTags") as ImageButton;
                    if (btnEdit != null)
                    {
                        // The client script gets the item id and the user's hub id; returning
                        // false stops the button from posting back.
                        btnEdit.OnClientClick = String.Format("openEditTags({0}, {1}, false); return false;", itemid, FlowUser.CurrentUserHubId);
                    }
                }
            }
        }

        protected void RadGrid1_ItemCommand(object sender, GridCommandEventArgs e)
        {
            switch (e.CommandName)
            {
                case "Edit":
                    // Turning off insert mode closes any open insert form so only the edit form
                    // shows.
                    e.Item.OwnerTableView.IsItemInserted = false;
                    break;
                // Inserts are handled here instead of in a separate insert handler.
                case "PerformInsert":
                    AddNewProgram(sender, e);
                    break;
                case "Delete":
                    // Cancelling stops the grid from passing the delete to its data source for
                    // users without edit rights.
                    if (!IsEditable)
                        e.Canceled = true;
                    break;
            }
        }

        protected void RadGrid1_UpdateCommand(object sender, GridCommandEventArgs e)
        {
            if (!IsEditable)
            {
                e.Canceled = true;
                return;
            }
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem item = (GridEditableItem)e.Item;
                Hashtable newValues = new Hashtable();
                // Update the values
                item.OwnerTableView.ExtractValuesFromItem(newValues, item);

                // update the cache table now
                Program aProgram = new Program();
                ProgramDAO dao = new ProgramDAO();
                // The primary key comes from the row's data key, not from the extracted form
                // values.
                aProgram.Id = Convert.ToInt32(((Hashtable)item.OwnerTableView.DataKeyValues[item.ItemIndex])["Id"]);
                aProgram.Rating = Convert.ToString(newValues["Rating"]);
                // Convert.ToInt32 turns a null duration into 0, but non-numeric text throws
                // FormatException, which is outside the try below.
                aProgram.Duration = Convert.ToInt32(newValues["Duration"]);
                aProgram.ShortName = Convert.ToString(newValues["ShortName"]);
                aProgram.NameLine1 = Convert.ToString(newValues["NameLine1"]);
                aProgram.NameLine2 = Convert.ToString(newValues["NameLine2"]);
                aProgram.Hashtag = Convert.ToString(newValues["Hashtag"]);
                aProgram.Name = Convert.ToString(newValues["Name"]);

                try
                {
                    dao.UpdateProgram(aProgram);
                }
                catch (Exception ex)
                {
                    // The error is shown to the user and the page carries on; the grid is not told
                    // the update failed.
                    FlowFunctions.ShowErrorMessage(RadAjaxManager1, ex.Message, true);
                }
            }
        }

        protected void AddNewProgram(object sender, GridCommandEventArgs e)
        {
            if (!IsEditable)
            {
                e.Canceled = true;
                return;
            }
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem item = (GridEditableItem)e.Item;
                Hashtable newValues = new Hashtable();
                // Update the values
                item.OwnerTableView.ExtractValuesFromItem(newValues, item);

                // update the cache table now
                int id = 0;
                Program aProgram = new Program();
                ProgramDAO dao = new ProgramDAO();
                aProgram.Id = 0;
                aProgram.Rating = Convert.ToString(newValues["Rating"]);
                aProgram.Duration = Convert.ToInt32(newValues["Duration"]);
                aProgram.ShortName = Convert.ToString(newValues["ShortName"]);
                aProgram.NameLine1 = Convert.ToString(newValues["NameLine1"]);
                aProgram.NameLine2 = Convert.ToString(newValues["NameLine2"]);
                aProgram.Hashtag = Convert.ToString(newValues["Hashtag"]);
                aProgram.Name = Convert.ToString(newValues["Name"]);

                try
                {
                    // The id returned by the DAO is stored both on the program and in id, which
                    // keys the tag rows below.
                    id = aProgram.Id = dao.AddProgram(aProgram);

                    List<TagEditorItem> newTags = null;
                    if (UseTags)
                    {
                        if (Session[NewTagsSession] != null)
                        {
                            newTags = Session[NewTagsSession] as List<TagEditorItem>;
                            // Tag rows are written against the Program table with the new
                            // program's id, and the DAO is disposed after AddList.
                            using (var tagDAO = new TagValueDAO(TagTable, id, 0))
                            {
                                tagDAO.AddList(newTags);
                            }
                        }
                        // Cleared even when no list was stored, so one insert's tags never reach
                        // the next. If AddProgram throws, this line is skipped and the list stays.
                        ClearTagSession();
                    }
                }
                catch (Exception ex)
                {
                    FlowFunctions.ShowErrorMessage(RadAjaxManager1, ex.Message, true);
                }
            }
        }

        protected void RadGrid1_ItemDeleted(object source, GridDeletedEventArgs e)
        {
            if (e.Exception != null)
            {
                // Marking the exception handled stops the grid from throwing it; the inner message
                // is preferred because it usually holds the underlying error.
                e.ExceptionHandled = true;
                ShowErrorMessage(e.Exception.InnerException != null ? e.Exception.InnerException.Message : e.Exception.Message);
            }
        }

        protected void RadGrid1_SortCommand(object source, GridSortCommandEventArgs e)
        {
            GridTableView owner = e.Item.OwnerTableView;
            GridSortExpression sortExpr;

            //Allow Naturalsorting on Elements only if sorting is enabled
            switch (e.SortExpression)
            {
                // Only the name column gets this sort cycle; other columns return and use the
                // grid's default sorting.
                case "name":
                    sortExpr = new GridSortExpression();
                    sortExpr.FieldName = e.SortExpression;
                    switch (e.OldSortOrder)
                    {
                        case GridSortOrder.None:
                            // Cycle for name: none goes to descending, descending to ascending,
                            // and ascending back to none when natural sort is allowed, otherwise
                            // to descending.
                            sortExpr.SortOrder = GridSortOrder.Descending;
                            break;
                        case GridSortOrder.Ascending:
                            sortExpr.SortOrder = owner.AllowNaturalSort ? GridSortOrder.None : GridSortOrder.Descending;
                            break;
                        case GridSortOrder.Descending:
                            sortExpr.SortOrder = GridSortOrder.Ascending;
                            break;
                    }

                    // Cancelling the default sort and adding the expression by hand makes the grid
                    // use this custom order.
                    e.Canceled = true;
                    owner.SortExpressions.AddSortExpression(sortExpr);
                    owner.Rebind();
                    break;

                default:
                    return;
            }

        }

        protected void list_ratingsDataBound(object sender, EventArgs e)
        {
            RadComboBox combobox = (RadComboBox)sender;
            // Adds a first entry with empty text and value "N/A", then runs the rating validator
            // once the list is bound.
            combobox.Items.Insert(0, new RadComboBoxItem("", "N/A"));
            GridEditFormItem item = (GridEditFormItem)combobox.NamingContainer;
            CustomValidator validation = (CustomValidator)item.FindControl("vld_ratingValid");
            validation.Validate();
        }

        #endregion

        #region Helper Functions

        private void ShowErrorMessage(string message)
        {
            // The text is cleaned before it goes inside a double-quoted JavaScript string for
            // radalert.
            message = TalmeviaHelper.CleanErrorTextForUserAlert(message);
            RadAjaxManager1.ResponseScripts.Add(String.Format("window.radalert(\"{0}\")", message));
        }

        #endregion

        #region Ratings Combobox Functions

        protected void RatingValidate(object source, ServerValidateEventArgs e)
        {
            // we need to add our rating here if it doesn't exist
            ProgramRatingsDAO dao = new ProgramRatingsDAO();
            // Any rating typed in that is not yet stored is added with an empty second argument,
            // so this validator always passes.
            ProgramRating output = dao.GetProgramRating(e.Value);
            if (output == null) dao.AddProgramRating(e.Value, "");

            e.IsValid = true;
        }

        #endregion
    }
}
