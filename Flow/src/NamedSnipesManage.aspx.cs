/*
 * Lists named snipes in a Telerik RadGrid, with optional grouping, per-column filters, a
 * multi-select channel filter and bulk delete. Filter state lives in Session so it outlasts the
 * page. On first load, NeedDataSource restores the saved expression and column filters; on later
 * postbacks it saves the current expression, and the Filter command records each column's function
 * and value. The grouping flag lives in ViewState: Page_Load seeds it on the first request and
 * reads it back on postbacks, and PreRender syncs the toolbar button and channel combo to the
 * stored state.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
using System.Collections.Generic;
using Flow.Common;

namespace Flow
{
    public partial class NamedSnipesManage : System.Web.UI.Page
    {

        public List<TagEditorItem> TagValueList;
        public List<TagEditorItem> TagValueUpdatedList;

        public int SegmentDelay = 9;
        private TagValueDAO.SupportedTable sTable = TagValueDAO.SupportedTable.SharedSnipe;
        /// <summary>
        /// Data access for the snipe list and for deletes.
        /// </summary>
        private NamedSnipeDAO nsDAO = new Flow.FlowCode.NamedSnipeDAO();
        private int hubId;
        /// <summary>
        /// ViewState key for the grouping flag; Page_Load reads it on every postback, so it must be
        /// seeded on the first request.
        /// </summary>
        private readonly string UseChannelsKey = "useChannels";

        /// <summary>
        /// Filters need to be just simple text comparison as we are not working with a linq query that will handle trunc of dates and numbers.
        /// So we don't need RadFilter
        /// </summary>
        readonly string NamedSnipeGridFilterExpKey = "NamedSnipeGridFilterExpression";
        /// <summary>
        /// Session key holding the List of ColumnFilter entries that NeedDataSource reapplies to
        /// the columns on a first load.
        /// </summary>
        readonly string NamedSnipeGridColFilterKey = "NamedSnipeGridColumnFilterKey";
        /// <summary>
        /// Starts empty and is replaced by the Session list whenever that key is present, so edits
        /// made here are saved back under the same key.
        /// </summary>
        private List<ColumnFilter> SessionFilters = new List<ColumnFilter>();

        /// <summary>
        /// False unless restored from ViewState in Page_Load, which runs before the grid and button
        /// event handlers read it.
        /// </summary>
        private bool useChannels;
        /// <summary>
        /// Session key for a comma-separated list of channel ids; null or empty is shown in the
        /// combo as every channel checked.
        /// </summary>
        readonly string ChannelFilterKey = "ChannelFilter";

        /// <summary>
        /// Runs the login and access-code check before anything else, then keeps the grouping flag
        /// in step with ViewState.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Flow.Common.UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");

            Flow.FlowCode.TalmeviaHelper.SetTitle("Named Snipes Overview", this.Page);
            if (!IsPostBack)
            {
                // Seeding false matters: on a postback the unboxing cast below would throw if the
                // key had never been set.
                ViewState[UseChannelsKey] = false;
            }
            else
            {
                useChannels = (bool)ViewState[UseChannelsKey];
            }

        }




        /// <summary>
        /// Toggles grouping from the toolbar button, writing the flag to both the field and
        /// ViewState so this request's rebind and later postbacks agree.
        /// </summary>
        protected void btnShowChannels_Clicked(object sender, EventArgs e)
        {
            var theBtn = sender as RadButton;
            // Update the grouping expression
            ViewState[UseChannelsKey] = useChannels = theBtn.Checked;

            if (useChannels)
            {
                // Add a group by expression
                GridGroupByExpression theGroupExpr = new GridGroupByExpression(RadGrid1.Columns.FindByUniqueName("Name"));
                RadGrid1.MasterTableView.GroupByExpressions.Add(theGroupExpr);
            }
            else
            {
                RadGrid1.MasterTableView.GroupByExpressions.Clear();
            }

            // Rebind so the changed group expressions take effect now, not on the next request.
            RadGrid1.Rebind();
        }

        /// <summary>
        /// Supplies the grid's rows each time it binds. An empty expression on a postback is never
        /// written to Session, so a stale expression is only cleared when ClearAllFilters removes
        /// the key.
        /// </summary>
        protected void RadGrid1_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            string expr = "";

            if (!Page.IsPostBack)
            {
                if (Session[NamedSnipeGridFilterExpKey] != null)
                {
                    expr = Convert.ToString(Session[NamedSnipeGridFilterExpKey]);
                }

                if (!string.IsNullOrEmpty(expr))
                {
                    RadGrid1.MasterTableView.FilterExpression = expr;
                }
                if (Session[NamedSnipeGridColFilterKey] != null)
                {
                    SessionFilters = (List<ColumnFilter>)Session[NamedSnipeGridColFilterKey];
                    // Saved filters whose column unique name no longer matches a column are
                    // skipped.
                    foreach (ColumnFilter filter in SessionFilters)
                    {
                        GridColumn col = RadGrid1.MasterTableView.GetColumnSafe(filter.ColumnName);
                        if (col != null)
                        {
                            col.CurrentFilterFunction = filter.FilterFunction;
                            col.CurrentFilterValue = filter.FilterValue;
                        }
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty((RadGrid1.MasterTableView.FilterExpression)))
                {
                    Session[NamedSnipeGridFilterExpKey] = RadGrid1.MasterTableView.FilterExpression;
                }
            }

            // Null when no channel selection has been made yet in this session.
            string filters = (string)Session[ChannelFilterKey];

            // Passes the grouping flag, an empty second argument and the channel id list.
            var list = nsDAO.GetSnipeList(useChannels, "", filters);
            RadGrid1.DataSource = list;
        }

        /// <summary>
        /// Builds the channel filter from the checked combo items. When every item is checked the
        /// list stays empty, so no restriction is stored. For example, checking values 3 and 7 out
        /// of five items gives "3,7," and then "3,7" after the trim.
        /// </summary>
        protected void listFilterChannels_SelectedIndexChanged(object sender, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            string channelIdList = "";
            var theFilterList = sender as RadComboBox;
            if (theFilterList.CheckedItems.Count < theFilterList.Items.Count)
            {
                foreach (var chItem in theFilterList.CheckedItems)
                {
                    channelIdList += chItem.Value + ",";
                }
            }

            channelIdList = channelIdList.Trim(',');
            // A missing Session value counts as "", so checking every item when nothing was stored
            // causes no rebind.
            string sessionValue = Session[ChannelFilterKey] == null ? "" : Session[ChannelFilterKey].ToString();
            if(sessionValue != channelIdList)
            {
               Session[ChannelFilterKey] = channelIdList;
                RadGrid1.MasterTableView.Rebind();
            }
        }
        /// <summary>
        /// Fills the channel combo with the channels of the current user's hub each time the combo
        /// initialises.
        /// </summary>
        protected void listChannelFilter_Init(object sender, EventArgs e)
        {
            var theFilterList = sender as RadComboBox;
            var chDao = new ChannelDAO();

            theFilterList.DataSource = chDao.GetChannelList(FlowUser.CurrentUserHubId);
            theFilterList.DataBind();

        }
        /// <summary>
        /// Runs after the event handlers, so the toolbar state and the count reflect this request's
        /// final grouping and data.
        /// </summary>
        protected void RadGrid1_PreRender(object sender, EventArgs e)
        {
            SetupRadGrid1CommandItem(sender as RadGrid);


            // Shows the number of items in the master table view, in parentheses.
            lblSnipeCnt.Text = $"({RadGrid1.MasterTableView.Items.Count})";

        }

        /// <summary>
        /// Expand All and Collapse All are enabled only when grouping is allowed and at least one
        /// group expression exists. The channel button's checked state is reset from the flag.
        /// </summary>
        protected void SetupRadGrid1CommandItem(RadGrid theGrid)
        {
            var cmdItems = theGrid.MasterTableView.GetItems(GridItemType.CommandItem);
            if ((cmdItems != null) && (cmdItems.GetLength(0) > 0))
            {
                bool supportGroups = (theGrid.GroupingEnabled && (theGrid.MasterTableView.GroupByExpressions.Count > 0));
                var itm = (GridCommandItem)theGrid.MasterTableView.GetItems(GridItemType.CommandItem)[0];
                GridExtend.EnableCommandItemWebControl(itm, "btnExpandAll", supportGroups, supportGroups);
                GridExtend.EnableCommandItemWebControl(itm, "btnCollapseAll", supportGroups, supportGroups);
                var btnChannels = itm.FindControl("btnShowChannels") as RadButton;
                btnChannels.Checked = useChannels;


            }
            // The filter combo is rebound on Init, so its checked items are restored here from the
            // Session id list.
            cmdItems = theGrid.MasterTableView.GetItems(GridItemType.FilteringItem);
            if ((cmdItems != null) && (cmdItems.GetLength(0) > 0))
            {
                var itm = (GridFilteringItem)theGrid.MasterTableView.GetItems(GridItemType.FilteringItem)[0];
                var filterItm = itm.FindControl("listFilterChannel") as RadComboBox;

                if (filterItm != null)
                {
                    var filterChnlIds = (string)Session[ChannelFilterKey];
                    if (!string.IsNullOrEmpty(filterChnlIds))
                    {

                        // Ids with no matching combo item are ignored.
                        var ids = filterChnlIds.Split(',');

                        foreach (var id in ids)
                        {
                            var item = filterItm.Items.FindItemByValue(id);
                            if (item != null) item.Checked = true;
                        }

                    }
                    else //Apply to ALL
                    {
                        // An empty list means no restriction, which is shown as every channel
                        // checked, matching how the change handler stores the all-checked case.
                        foreach (RadComboBoxItem item in filterItm.Items)
                        {
                            item.Checked = true;
                        }
                    }
                }

            }
        }

        protected void RadGrid1_ItemCreated(object sender, GridItemEventArgs e)
        {

        }

        /// <summary>
        /// TagTime is a nullable time-of-day span. It is added to today's date only to format it,
        /// so 14:30 shows as a short time in the current culture. The text is appended to whatever
        /// the literal already holds.
        /// </summary>
        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                var item = e.Item.DataItem as ChannelNamedSnipe;
                var lbl = e.Item.FindControl("lblTagTime") as Literal;

                if (item.TagTime != null)
                {
                    lbl.Text += (DateTime.Today + item.TagTime.Value).ToShortTimeString();
                }
                else
                {
                    lbl.Visible = false;
                }


                //Remove the meatball div completely if we don't have any Dynamic info.
                if (item.DynamicTagCount == 0)
                {
                    e.Item.FindControl("divTags").Visible = false;
                }

                // The channel tooltip appears only when a snipe has more than one channel name; it
                // is then bound as a bullet list of those names.
                var channel = e.Item.FindControl("tipChannel");
                channel.Visible = (item.ChannelNames != null && item.ChannelNames.Count > 1);

                if (channel.Visible)
                {
                    var bulletList = channel.FindControl("bulletListChannels") as BulletedList;
                    if (bulletList != null)
                    {
                        bulletList.DataSource = item.ChannelNames;
                        bulletList.DataBind();
                    }
                }


            }
        }

        /// <summary>
        /// Removes all three Session filter keys and resets every column filter and the master
        /// expression. The grouping flag is left unchanged.
        /// </summary>
        protected void ClearAllFilters()
        {
            Session.Remove(NamedSnipeGridColFilterKey);
            Session.Remove(NamedSnipeGridFilterExpKey);
            Session.Remove(ChannelFilterKey);
            // Reset column filters.
            foreach (GridColumn column in RadGrid1.MasterTableView.Columns)
            {
                column.CurrentFilterFunction = GridKnownFunction.NoFilter;
                column.CurrentFilterValue = string.Empty;
            }
            // Reset master table filter.
            RadGrid1.MasterTableView.FilterExpression = string.Empty;

            RadGrid1.Rebind();
        }

        /// <summary>
        /// Each command name is checked independently rather than as an else-chain.
        /// </summary>
        protected void RadGrid1_ItemCommand(object sender, Telerik.Web.UI.GridCommandEventArgs e)
        {
            if (e.CommandName == "Edit") // "Edit" button clicked
            {
                e.Item.OwnerTableView.IsItemInserted = false;

            }

            if (e.CommandName == "Delete-Selected")
            {
                DeleteSelectedItems();
            }
            if (e.CommandName == "Clear-All-Filters")
            {
                ClearAllFilters();
            }
            if (e.CommandName == "Filter")
            {

                // The Filter argument is a Pair of the filter function name and the column unique
                // name; the function name is parsed into GridKnownFunction and throws if it
                // matches no member.
                Pair pairCommandParameter = (Pair)e.CommandArgument;
                var filterName = (GridKnownFunction)System.Enum.Parse(typeof(GridKnownFunction), pairCommandParameter.First.ToString());
                var columnName = pairCommandParameter.Second.ToString();

                string filterValue = "";

                switch (columnName)
                {
                    // Date columns read a RadDatePicker; no selected date gives "".
                    case "Expiry":
                    case "Start":
                        //need to get datetime filter object.
                        var dateFilter = (((GridFilteringItem)e.Item)[columnName].Controls[0] as RadDatePicker);
                        filterValue = dateFilter.SelectedDate == null ? "" : dateFilter.SelectedDate.Value.ToString();
                        break;
                    // The client column reads the text of its combo, and stays "" if the combo is
                    // not found.
                    case "ClientName":
                        var clientDDL = ((GridFilteringItem)e.Item)[columnName].FindControl("ClientFilterList") as RadComboBox;
                        if (clientDDL != null)
                        {
                            filterValue = clientDDL.Text;
                        }
                        break;
                    default:
                        // All other columns take the first control of the filter cell as a
                        // TextBox.
                        var textFilter = (((GridFilteringItem)e.Item)[columnName].Controls[0] as TextBox);
                        filterValue = textFilter.Text;
                        break;
                }

                if (Session[NamedSnipeGridColFilterKey] != null)
                    SessionFilters = (List<ColumnFilter>)Session[NamedSnipeGridColFilterKey];

                // Update-or-add keeps at most one entry per column, which SingleOrDefault relies
                // on.
                var filter = SessionFilters.Where(x => x.ColumnName == columnName).SingleOrDefault();

                if (filter == null)
                {
                    SessionFilters.Add(new ColumnFilter()
                    { ColumnName = columnName, FilterFunction = filterName, FilterValue = filterValue });
                }
                else
                {
                    filter.FilterFunction = filterName;
                    filter.FilterValue = filterValue;
                }
                //save the filters because of rebind!
                Session[NamedSnipeGridColFilterKey] = SessionFilters;

            }
        }

        /// <summary>
        /// Deletes only selected rows with ChannelId 0 and a positive Id. The first exception stops
        /// the loop, so rows deleted before it stay deleted. The message is shown to the user and
        /// the grid still rebinds.
        /// </summary>
        private void DeleteSelectedItems()
        {

            try
            {
                foreach (GridDataItem item in RadGrid1.MasterTableView.GetSelectedItems())
                {
                    var channelId = Convert.ToInt32(item.GetDataKeyValue("ChannelId"));
                    var snipeId = Convert.ToInt32(item.GetDataKeyValue("Id"));
                    //don't delete group rows.
                    if (channelId == 0 && snipeId > 0)
                    {
                        nsDAO.DeleteSnipe(snipeId);
                    }
                }

            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.Message);
            }
            RadGrid1.Rebind();

        }



        /// <summary>
        /// Replaces the default sort cycle for Name and Description: none goes to descending,
        /// descending to ascending, and ascending to none when natural sort is allowed, otherwise
        /// back to descending. Other columns keep the grid's default sorting.
        /// </summary>
        protected void RadGrid1_SortCommand(object source, GridSortCommandEventArgs e)
        {
            GridTableView tableView = e.Item.OwnerTableView;
            switch (e.SortExpression)
            {
                case "Name":
                case "Description":
                    {
                        GridSortExpression sortExpression = new GridSortExpression();
                        sortExpression.FieldName = e.SortExpression;
                        switch (e.OldSortOrder)
                        {
                            case GridSortOrder.None:
                                sortExpression.SortOrder = GridSortOrder.Descending;
                                break;
                            case GridSortOrder.Ascending:
                                sortExpression.SortOrder = tableView.AllowNaturalSort
                                        ? GridSortOrder.None : GridSortOrder.Descending;
                                break;
                            case GridSortOrder.Descending:
                                sortExpression.SortOrder = GridSortOrder.Ascending;
                                break;
                        }
                        // Cancelling the default handling stops the grid applying its own order on
                        // top of the added expression.
                        e.Canceled = true;
                        tableView.SortExpressions.AddSortExpression(sortExpression);
                        tableView.Rebind();
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Cleans the message, then queues a radalert call in the AJAX response; the text is placed
        /// inside a double-quoted script string.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            message = TalmeviaHelper.CleanErrorTextForUserAlert(message);
            this.RadAjaxManager1.ResponseScripts.Add(String.Format("window.radalert(\"{0}\")", message));
        }

        /// <summary>
        /// One saved filter per grid column, stored in Session and reapplied to the column on a
        /// first load.
        /// </summary>
        class ColumnFilter
        {
            public string ColumnName { get; set; }
            public string FilterValue { get; set; }
            public GridKnownFunction FilterFunction { get; set; }
        }
    }
}
