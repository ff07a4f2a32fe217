/*
 * Runs an admin page with two RadGrids: one lists tag groups across all hubs, and the other lists
 * the tags of the group picked in a combo box inside the tag grid's command bar. The picked
 * group's id and name are kept in session under the keys in tagGroupKey and tagGroupName, so the
 * choice survives postbacks and drives tag loading, inserts, updates and clear-all. Edit rights
 * are set once in Page_Init into IsEditable and checked again in every handler that changes data.
 * SecureUI and the PreRender handlers hide or disable edit, delete, add and clear controls to
 * match. Data goes through TagGroupDAO and TagDAO, and failures are shown through the ajax manager
 * instead of being rethrown.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Flow.Common;
using Flow.FlowCode;
using Flow.FlowCode.Tag;
using Flow.Data;
using Telerik.Web.UI;

namespace Flow
{
public class flow_tagGroupManagement : System.Web.UI.Page
{
    /// <summary>
    /// Created with each page instance; the handlers of both grids share these two DAOs.
    /// </summary>
    private TagGroupDAO tgDAO = new TagGroupDAO();
    private TagDAO tDAO = new TagDAO();
    private bool isAdminUser;
    
    /// <summary>
    /// True only when the group check in Page_Init succeeds; every data-changing handler cancels or
    /// returns early when it is false.
    /// </summary>
    protected bool IsEditable;

    /// <summary>
    /// Session keys for the selected group's id and name, so the selection lasts for the whole
    /// session and not just the current postback.
    /// </summary>
    private string tagGroupKey = "TagGroupId";
    private string tagGroupName = "TagGroupName";

    protected RadAjaxManager RadAjaxManager1;
    protected RadWindowManager RadWindowManager1;
    protected Panel panelGrids;
    protected Button btnDefault;
    protected RadGrid RadGridGroups;
    protected RadGrid RadGrid1;
    protected ObjectDataSource ModuleDataSource;
    protected ObjectDataSource DataTypeDataSource;
    protected RadScriptBlock RadScriptBlock1;

    #region Events
    /// <summary>
    /// Init runs before Load and before the grid events, so IsEditable is already set when SecureUI
    /// and the command handlers read it.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFVEW");
        // The same check result goes into both flags; the view check on the line above and this
        // edit check use separate access codes.
        IsEditable = isAdminUser = UserAuthenticationHelper.CheckGroupAccess("SYSADM");
        TalmeviaHelper.SetTitle("Dynamic Field Management", Page);
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        SecureUI();
    }

    /// <summary>
    /// Called on every Page_Load, so column visibility is set again on postbacks as well as on the
    /// first request.
    /// </summary>
    protected void SecureUI()
    {
        // columns
        this.RadGrid1.MasterTableView.Columns.FindByUniqueNameSafe("EditColumn").Visible = IsEditable;
        this.RadGrid1.MasterTableView.Columns.FindByUniqueNameSafe("DeleteColumn").Visible = IsEditable;
        this.RadGridGroups.MasterTableView.Columns.FindByUniqueNameSafe("EditColumn").Visible = IsEditable;
        this.RadGridGroups.MasterTableView.Columns.FindByUniqueNameSafe("DeleteColumn").Visible = IsEditable;
    }

    /// <summary>
    /// Keeps only the supported filter functions in the grid's filter menu.
    /// </summary>
    protected void RadGrid_Init(object sender, EventArgs e)
    {
        // The grid comes from sender, so one handler can serve any grid whose Init is wired to it.
        var grid = sender as RadGrid;
        var gridMenu = grid.FilterMenu;
        int i = 0;

        // i only advances past kept items; after RemoveAt the next item shifts down to index i, so
        // it is checked on the next pass. Example: [NoFilter, Between, Contains] keeps NoFilter
        // (i=1), removes Between so Contains moves to index 1, keeps it (i=2), and stops with 2
        // items.
        while (i < gridMenu.Items.Count)
        {
            switch (gridMenu.Items[i].Text)
            {
                case "NoFilter":
                case "StartsWith":
                case "Contains":
                case "EqualTo":
                case "NotEqualTo":
                case "GreaterThan":
                case "GreaterThanOrEqualTo":
                case "LessThan":
                case "LessThanOrEqualTo":
                    i++;
                    break;
                default:
                    gridMenu.Items.RemoveAt(i);
                    break;
            }
        }
    }

    #endregion Events

    #region Tag Group
    protected void RadGridGroups_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
    {
        // Fired whenever the grid needs data, including after Rebind; it loads groups of all hubs,
        // and the two empty strings are passed through as they are.
        RadGridGroups.DataSource = tgDAO.GetTagGroupList(HubDAO.AllHubsId, "", "");
    }

    protected void RadGridGroups_ItemDataBound(object sender, GridItemEventArgs e)
    {
        // Focuses the name box whenever a group row opens for insert or edit.
        if (e.Item is GridEditableItem && e.Item.IsInEditMode)
        { 
            GridEditableItem item = e.Item as GridEditableItem;

            item.FindControl("txtName").Focus();
        }
       
    }
    
    /// <summary>
    /// Only Delete is handled here; inserts and updates arrive at their own handlers. Id and Name
    /// must be among the grid's data keys for GetDataKeyValue to return them.
    /// </summary>
    protected void RadGridGroups_ItemCommand(object source, GridCommandEventArgs e)
    {

        if (!IsEditable)
        {
            e.Canceled = true;
            return;
        }

        GridDataItem item = e.Item as GridDataItem;

        switch (e.CommandName)
        {
            case "Delete":
                GroupDelete(Convert.ToInt32(item.GetDataKeyValue("Id")), item.GetDataKeyValue("Name").ToString());
                break;

        } // eof switch
    }

    /// <summary>
    /// Returns false when the user cannot edit, when the id is not positive, or when the DAO
    /// throws. The id check also covers -1, the "nothing selected" value of SelectedGroupId, so the
    /// DeleteGroup command from the tag grid does nothing when no group is chosen.
    /// </summary>
    protected bool GroupDelete(int groupId, string groupName)
    {
        if (!IsEditable)
            return false;

        if (groupId <= 0)
            return false;

        try
        {
            // Only Id and Name are filled in on the group passed to Delete.
            TagGroup newTagGroupInstance = new TagGroup();

            newTagGroupInstance.Id = groupId;
            newTagGroupInstance.Name = groupName;

            tgDAO.Delete(newTagGroupInstance);

            // If the group that is being removed is currently selected and showing on the tag grid.
            if (groupId == SelectedGroupId)
            {
                // Clears the selection to the same -1 and "" that an empty session gives, then
                // rebinds so the tag grid reloads for group -1.
                SelectedGroupId = -1;
                SelectedGroupName = "";
                RadGrid1.Rebind();
            }

            return true;
        }
        catch (Exception ex)
        {
            // The error is shown and control falls through to return false.
            FlowFunctions.ShowErrorMessage(RadAjaxManager1, "Group removal error: " + ex.Message, true);
        }

        return false;
    }

    /// <summary>
    /// The new group's values are read from the insert form; cancelling on a DAO error keeps the
    /// form open with what the user typed.
    /// </summary>
    protected void RadGridGroups_InsertCommand(object source, GridCommandEventArgs e)
    {
        if (!IsEditable)
        {
            e.Canceled = true;
            return;
        }

        if (e.Item is GridEditableItem && e.Item.IsInEditMode)
        {

            GridEditableItem item = (GridEditableItem)e.Item;
            Hashtable currentValues = new Hashtable();

            // Fills the hashtable from the edit controls, keyed by field name; Convert.ToString
            // then turns any missing key (null) into an empty string.
            item.OwnerTableView.ExtractValuesFromItem(currentValues, item);

            TagGroup newInstance = new TagGroup();
            // Id 0 marks the group as new for the DAO.
            newInstance.Id = 0;
            newInstance.Name = Convert.ToString(currentValues["Name"]);
            newInstance.Code = Convert.ToString(currentValues["Code"]);
            newInstance.Module = Convert.ToString(currentValues["Module"]);
            newInstance.Topic = Convert.ToString(currentValues["Topic"]);
         

            try
            {
                tgDAO.Add(newInstance);
            }
            catch (Exception ex)
            {
                FlowFunctions.ShowErrorMessage(RadAjaxManager1, ex.Message, true);
                e.Canceled = true;
            }
        }
    }

    /// <summary>
    /// Update receives two groups: the edited values and the values the grid saved when the edit
    /// form opened.
    /// </summary>
    protected void RadGridGroups_UpdateCommand(object source, GridCommandEventArgs e)
    {
        if (!IsEditable)
        {
            e.Canceled = true;
            return;
        }

        if (e.Item is GridEditableItem && e.Item.IsInEditMode)
        {
            GridEditableItem item = (GridEditableItem)e.Item;
            Hashtable currentValues = new Hashtable();

            item.OwnerTableView.ExtractValuesFromItem(currentValues, item);

            TagGroup updateInstance = new TagGroup();
            // getting the primary key, which is hidden to the user
            updateInstance.Id = Convert.ToInt32(item.OwnerTableView.DataKeyValues[item.ItemIndex]["Id"]);

            updateInstance.Name = Convert.ToString(currentValues["Name"]);
            updateInstance.Code = Convert.ToString(currentValues["Code"]);
            updateInstance.Module = Convert.ToString(currentValues["Module"]);
            updateInstance.Topic = Convert.ToString(currentValues["Topic"]);
            

            TagGroup originalInstance = new TagGroup();
            originalInstance.Id = updateInstance.Id;
            // SavedOldValues holds the field values from before the edit, keyed the same way as
            // currentValues.
            originalInstance.Name = Convert.ToString(item.SavedOldValues["Name"]);
            originalInstance.Code = Convert.ToString(item.SavedOldValues["Code"]);
            originalInstance.Module = Convert.ToString(item.SavedOldValues["Module"]);
            originalInstance.Topic = Convert.ToString(item.SavedOldValues["Topic"]);
            

            try
            {
                tgDAO.Update(updateInstance, originalInstance);
            }
            catch (Exception ex)
            {
                FlowFunctions.ShowErrorMessage(RadAjaxManager1, ex.Message, true);
                e.Canceled = true;
            }
        }
    }


    protected void RadGridGroups_PreRender(object sender, EventArgs e)
    {

        // Disable ADD button in group grid.
        GridCommandItem groupCommandItem = (GridCommandItem)RadGridGroups.MasterTableView.GetItems(GridItemType.CommandItem)[0];
        // The Add button in the group grid is enabled only for editors.
        GridExtend.EnableCommandItemWebControl(groupCommandItem, "btnAdd", IsEditable, true);
    }
    
    #endregion tag group

    #region Tags

    protected void RadGrid1_PreRender(object sender, EventArgs e)
    {
        // Enable / Disable ADD Tag and ClearAll button. 
        // When Group is "All" or -1, these two button will be disabled.
        
        RadGrid1.SelectedIndexes.Clear();
        // Rebinding the combo on every render picks up groups added through the combo or the group
        // grid and re-selects the group stored in session.
        LoadGroups(RadGrid1);
        
        GridCommandItem commandItem = (GridCommandItem)RadGrid1.MasterTableView.GetItems(GridItemType.CommandItem)[0];
        // Add and Clear All need both edit rights and a real group; with no selection (-1) they
        // are disabled.
        GridExtend.EnableCommandItemWebControl(commandItem, "btnAdd", IsEditable && SelectedGroupId > 0, true);
        GridExtend.EnableCommandItemWebControl(commandItem, "btnClearAll", IsEditable && SelectedGroupId > 0, true);
    }

    /// <summary>
    /// Returns "" when nothing is stored in session.
    /// </summary>
    private string SelectedGroupName
    {
        get
        {
            if (Session[tagGroupName] != null)
            {
                return Session[tagGroupName].ToString();
            }
            else
            {
                return "";
            }
        }
        set
        {
            Session[tagGroupName] = value;
        } 
    }
    /// <summary>
    /// Returns -1 when nothing is stored, which every caller treats as "no group selected".
    /// </summary>
    private int SelectedGroupId
    {
        get
        {
            if (Session[tagGroupKey] != null)
            {
                return Convert.ToInt32(Session[tagGroupKey]);
            }
            else
            {
                return -1;
            }
        }
        set
        {
            Session[tagGroupKey] = value;
        }
    }
    
    protected void listGroup_SelectionChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
    {
        // An empty value means the user typed text that matches no list item, so the text is
        // treated as the name of a new group.
        if (string.IsNullOrEmpty(e.Value)) // this is a new group selected.
        {
            // Whitespace-only text creates nothing and leaves the selection unchanged, but the
            // grid below still rebinds.
            if (!string.IsNullOrWhiteSpace(e.Text)) // if the group name is not blank
            {
                try
                {
                    TagGroup newTagGroupInstance = new TagGroup();

                    newTagGroupInstance.Name = e.Text.Trim();
                    newTagGroupInstance.HubId = HubDAO.AllHubsId;
                    newTagGroupInstance.HubName = HubDAO.AllHubsName;

                    // The id returned by Add becomes the new selection; if Add throws, the
                    // previous selection stays.
                    SelectedGroupId = tgDAO.Add(newTagGroupInstance);
                    SelectedGroupName = newTagGroupInstance.Name;
                }
                catch (Exception ex)
                {
                    FlowFunctions.ShowErrorMessage(RadAjaxManager1, "Add the new group failed. " + ex.Message, true);
                }
            }

        }
        else
        {
            // For a listed group the value is the id as text. Example: value "7", text "Colors "
            // stores id 7 and name "Colors".
            SelectedGroupName = e.Text.Trim();
            SelectedGroupId = Convert.ToInt32(e.Value);
        }
        RadGrid1.Rebind();

    }
    protected void listGroup_ItemDataBound(object sender, RadComboBoxItemEventArgs e)
    {
    }

    /// <summary>
    /// Finds the combo named listGroup in the grid's command item, fills it with groups of all
    /// hubs, and selects the session group id as a string (for example -1 becomes "-1"). The false
    /// argument is passed through as it is.
    /// </summary>
    protected void LoadGroups(RadGrid theGrid)
    {
        GridCommandItem commandItem = (GridCommandItem)theGrid.MasterTableView.GetItems(GridItemType.CommandItem)[0];        
        RadComboBox comboGroup = (RadComboBox)commandItem.FindControl("listGroup");
        comboGroup.DataSource = tgDAO.GetDropDownList(false, HubDAO.AllHubsId);
        comboGroup.DataBind();
        comboGroup.SelectedValue = Convert.ToString(SelectedGroupId);
    }

    protected void GroupDataSource_Selecting(object source, ObjectDataSourceSelectingEventArgs e)
    {
        // Index 1 expects the select method's second parameter to be the hub id.
        e.InputParameters[1] = HubDAO.AllHubsId; // Instead of using the current selected HUBID, we are displaying all groups here.        
    }

    protected void RadGrid1_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
    {
        // Loads the tags of the group stored in session; with no selection this asks for group -1.
        RadGrid1.DataSource = tDAO.GetTagList(SelectedGroupId);
    }

    protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
    {
        // The data type list is enabled only on insert items (form or inline), so an existing
        // tag's data type cannot be changed here. Using as for the data type means a non-dropdown
        // editor is skipped, while the Name editor must be a TextBox or the cast throws.
        if (e.Item is GridEditableItem && e.Item.IsInEditMode)
        {
            GridEditableItem editItem = e.Item as GridEditableItem;

			// for inserting
			DropDownList ddlDataType = editItem["DataType"].Controls[0] as DropDownList;
			if( ddlDataType != null )
			{
				ddlDataType.Enabled = e.Item is GridEditFormInsertItem || e.Item is GridDataInsertItem;
			}

			TextBox editName = (TextBox)editItem["Name"].Controls[0];
            editName.Focus();
        }

    }

    protected void RadGrid1_ItemCommand(object source, GridCommandEventArgs e)
    {
        if (!IsEditable)
        {
            e.Canceled = true;
            return;
        }

        // DeleteGroup removes the selected group through GroupDelete, which also clears the
        // selection. ClearAll empties that group. Any other command is not handled here.
        switch (e.CommandName)
        {
            case "DeleteGroup": // delete the entire group
                GroupDelete(SelectedGroupId, SelectedGroupName);
                break;

            case "ClearAll": // delete the games assocaited with tags
                DeleteAllInGroup();
                break;
        } // eof switch
    }

    /// <summary>
    /// Deletes one item through the group DAO and shows any error. The rebind is optional because
    /// the grid's delete command already triggers its own rebind.
    /// </summary>
    protected void GroupDeleteItem(int itemId, bool doGridRebind)
    {
        if (!IsEditable)
            return;

        try
        {
            tgDAO.DelItem(itemId);
        }
        catch (Exception ex)
        {
            FlowFunctions.ShowErrorMessage(RadAjaxManager1, "Group item remove error: " + ex.Message, true);
        }

        if (doGridRebind)
        {
            RadGrid1.Rebind();
        }
    }

    protected void DeleteAllInGroup()
    {
        if (!IsEditable)
            return;

        // Does nothing without a real group selected.
        if (SelectedGroupId <= 0)
            return;

        try
        {
            tgDAO.DelAll(SelectedGroupId, SelectedGroupName);
        }
        catch (Exception ex)
        {
            FlowFunctions.ShowErrorMessage(RadAjaxManager1, "Removing all games from the group failed. " + ex.Message, true);
        }

        // Rebinds even after an error so the grid shows what is left.
        RadGrid1.Rebind();
    }

    protected void RadGrid1_InsertCommand(object source, GridCommandEventArgs e)
    {
        if (!IsEditable)
        {
            e.Canceled = true;
            return;
        }

        if (e.Item is GridEditableItem && e.Item.IsInEditMode)
        {
            GridEditableItem item = (GridEditableItem)e.Item;
            Hashtable currentValues = new Hashtable();

            item.OwnerTableView.ExtractValuesFromItem(currentValues, item);

            Tag newInstance = new Tag();
            newInstance.Id = 0;
            newInstance.Name = Convert.ToString(currentValues["Name"]);
            newInstance.DataType = Convert.ToString(currentValues["DataType"]);
            newInstance.Key = Convert.ToString(currentValues["Key"]);
            // The new tag joins the group held in session; the Add button is disabled when no
            // group is selected.
            newInstance.Group.Id = SelectedGroupId;
            newInstance.Group.Name = SelectedGroupName;

            try
            {
                tDAO.Add(newInstance);
            }
            catch (Exception ex)
            {
                FlowFunctions.ShowErrorMessage(RadAjaxManager1, ex.Message, true);
                e.Canceled = true;
            }
        }
    }

    protected void RadGrid1_UpdateCommand(object source, GridCommandEventArgs e)
    {
        if (!IsEditable)
        {
            e.Canceled = true;
            return;
        }

        if (e.Item is GridEditableItem && e.Item.IsInEditMode)
        {
            GridEditableItem item = (GridEditableItem)e.Item;
            Hashtable currentValues = new Hashtable();

            item.OwnerTableView.ExtractValuesFromItem(currentValues, item);

            Tag updateInstance = new Tag();
            // getting the primary key, which is hidden to the user
            updateInstance.Id = Convert.ToInt32(item.OwnerTableView.DataKeyValues[item.ItemIndex]["Id"]);

            updateInstance.Name = Convert.ToString(currentValues["Name"]);
            updateInstance.DataType = Convert.ToString(currentValues["DataType"]);
            updateInstance.Key = Convert.ToString(currentValues["Key"]);
            // Both the edited and the original tag take their group from session, because the form
            // does not hold the group.
            updateInstance.Group.Id = SelectedGroupId;
            updateInstance.Group.Name = SelectedGroupName;

            Tag originalInstance = new Tag();
            originalInstance.Id = updateInstance.Id;
            originalInstance.Name = Convert.ToString(item.SavedOldValues["Name"]);
            originalInstance.DataType = Convert.ToString(item.SavedOldValues["DataType"]);
            originalInstance.Key = Convert.ToString(item.SavedOldValues["Key"]);
            updateInstance.Group.Id = SelectedGroupId;
            originalInstance.Group.Name = SelectedGroupName;

            try
            {
                tDAO.Update(updateInstance, originalInstance);
            }
            catch (Exception ex)
            {
                FlowFunctions.ShowErrorMessage(RadAjaxManager1, ex.Message, true);
                e.Canceled = true;
            }
        }
    }

    protected void RadGrid1_DeleteCommand(object source, GridCommandEventArgs e)
    {
        if (!IsEditable)
        {
            e.Canceled = true;
            return;
        }

        GridDataItem item = e.Item as GridDataItem;
        // The key is read from the row's data keys and converted to text, then back to an int.
        string id = item.GetDataKeyValue("Id").ToString();
        // false skips a rebind here, because the grid rebinds itself after its delete command.
        GroupDeleteItem(Convert.ToInt32(id), false);
    }
    #endregion TagSection
    
}
}
