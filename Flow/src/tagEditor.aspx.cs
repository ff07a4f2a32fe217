/*
 * Runs a popup page that edits tag values for one record of the table named in the query string,
 * using the TagEditor control. On the first request it loads the editor tags through TagValueDAO.
 * For a record not yet created (r = 0) it then applies tags saved earlier in session to that list.
 * When the control reports changes, a new record keeps them in session under keys built from the
 * table name, while an existing record writes them through TagValueDAO right away. After a save,
 * PreRender sends a script with the new and updated counts back to the client.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Flow.Common;
using Flow.FlowCode.Tag;
using Flow.Controls.Tags;
using Telerik.Web.UI;

namespace Flow
{
public class tagEditor : Page
{   private string tableName = "";
    /// <summary>
    /// Parsed from the t parameter; Enum.Parse throws if the parameter is missing or is not a
    /// member name.
    /// </summary>
    private TagValueDAO.SupportedTable sTable = TagValueDAO.SupportedTable.None;

    /// <summary>
    /// A recId of 0 means the record is still being added, so changes go to session instead of the
    /// database.
    /// </summary>
    int recId;
    int hubId;
    public List<TagEditorItem> TagValueList;
    bool cancelled = false;
    bool doCloseWindow = false;
    /// <summary>
    /// Set by TagEditor_OnTagsChanged and written into the client script in PreRender.
    /// </summary>
    int newCnt =0;
    int updCnt =0;

    protected HtmlForm formTagEditor;
    protected RadScriptManager RadScriptManager1;
    protected RadAjaxManager RadAjaxManager1;
    protected RadWindowManager RadWindowManager1;
    protected Panel Panel1;
    protected TagEditor TagEditor1;
    protected RadScriptBlock RadScriptBlock2;

    #region Event Handlers
    protected void Page_Load(object sender, EventArgs e)
    {
        CacheVersions.AddCssLink("~/Styles/smc_control_flow.css", "9.3.5.5", Page);
        CacheVersions.AddCssLink("~/Styles/smc_style_flow.css", "9.3.5.5", Page);
        CacheVersions.AddCssLink("~/Styles/smc_extras_flow.css", "9.3.5.5", Page);
        CacheVersions.AddCssLink("~/Styles/SMCV4.css", "9.3.5.5", Page);
        ScriptManager.GetCurrent(Page).Scripts.Add(new ScriptReference(this.Page.ResolveUrl("~/Scripts/sr_general.js?v=9.3.5.6")));

        // Convert.ToInt32 returns 0 for a missing parameter, so a request without r is treated as
        // a new record.
        recId = Convert.ToInt32(Request.QueryString["r"]);
        tableName = Request.QueryString["t"];
        hubId = Convert.ToInt32(Request.QueryString["h"]);
        sTable = (TagValueDAO.SupportedTable)Enum.Parse(typeof(TagValueDAO.SupportedTable), tableName);

        // Making sure the tag editor control is using correct tablename (GAME, CREDIT, PAYER )
        TagEditor1.Module = tableName;

        if (!IsPostBack)
        {            
            // The DAO is disposed as soon as the list is read.
            using (TagValueDAO tagValDAO = new TagValueDAO(sTable, recId, 0))
            {
                TagValueList = tagValDAO.GetEditorTags(TagDAO.UseDisplayNames, hubId, "", "", true);
            }

            // On first time add a game, need to check it there are review tags in session to be added.
            if (recId == 0 && Session[string.Format("Add_{0}_NewTags", sTable)] != null)
            {   
                // This list was stored by TagEditor_OnTagsChanged during an earlier save of this
                // not-yet-created record. newTagList gathers the blank slots with editable keys
                // that can receive custom tags.
                var sessionValueList = Session[string.Format("Add_{0}_NewTags", sTable)] as List<TagEditorItem>;
                var newTagList = TagValueList.FindAll(x => x.IsKeyEditable && string.IsNullOrEmpty(x.Key));                

                int i = 0;
                TagEditorItem item = null;
                // Each session tag is matched by tag id, then by key in the logo group, then by
                // key in the no-group set. A match takes the saved value and moves to the used
                // group. An unmatched tag fills the next blank slot. Example: 3 unmatched tags and
                // 2 slots fill both slots and drop the third.
                for (int t = 0; t < sessionValueList.Count; t++)
                {                 
                    // If session saved review tags already exist in the system tag table, we want to use the saved value rather than the default value.
                    item = TagValueList.Find(x=>x.TagId > 0 && x.TagId == sessionValueList[t].TagId);

                    // if it is not an existing tags, try to see if it is one of the logo/review tags
                    if( item == null )
                    {                        
                        item = TagValueList.Find(x => x.GroupName == TagValueDAO.LogoGroupName && x.Key == sessionValueList[t].Key);
                    }

                    // if it is not an existing tags, try to see if it is one of the none group tags                    
                    if (item == null)
                    {
                        item = TagValueList.Find(x => x.GroupName == TagValueDAO.NoGroupName && x.Key == sessionValueList[t].Key);
                    }


                    if (item != null)
                    {
                        item.Value = sessionValueList[t].Value;
                        item.TopGroup = TagValueDAO.UsedGroupName;
                        item.IsIncluded = true;
                    }
                    else if (i < newTagList.Count)
                    {
                        newTagList[i].Key = sessionValueList[t].Key;
                        newTagList[i].Name = sessionValueList[t].Key;
                        newTagList[i].DataType = sessionValueList[t].DataType;
                        newTagList[i].Value = sessionValueList[t].Value;
                        newTagList[i].TopGroup = TagValueDAO.UsedGroupName;
                        newTagList[i].IsIncluded = true;
                        i++;
                    }
                }
            }

            // Binds only on the first request; postbacks keep the control's own state.
            TagEditor1.DataBind();
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // Event handlers run before PreRender, so the counts and flags are final here; the script
        // is added only after a save that raised no errors.
        var script = string.Format("newCount = {0}; updatedCount = {1}; returnToParent({2});", newCnt, updCnt, cancelled ? "true" : "false");
        if (doCloseWindow)
        {
            RadAjaxManager.GetCurrent(Page).ResponseScripts.Add(script);
        }
    }

    protected void TagEditor_OnSaveTags(object sender, EventArgs e)
    {
        doCloseWindow = true;
    }

    // When the Item is saved, this event is also fired. 
    protected void TagEditor_OnTagsChanged(object sender, TagsChangedEventArgs e)
    {
        // Recorded for the script built in Page_PreRender.
        newCnt = e.NewItems.Count;
        updCnt = e.UpdatedItems.Count;

        if (recId == 0) // adding a game
        {
            // Keys embed the table name, for example Add_GAME_NewTags when t is GAME; Page_Load
            // reads the NewTags entry back.
            Session[string.Format("Add_{0}_NewTags", sTable)] = e.NewItems;
            Session[string.Format("Add_{0}_UpdatedTags", sTable)] = e.UpdatedItems;
            Session[string.Format("Add_{0}_OriginalTags", sTable)] = e.OriginalItems;
        }      
        else
        {
            string newMsg = "";
            using (var tagValDAO = new TagValueDAO(sTable, recId, 0))
            {
                try
                {
                    // Errors are collected instead of rethrown, so one failed add or update does
                    // not stop the others.
                    tagValDAO.AddList(e.NewItems);
                }
                catch (Exception ex)
                {
                    newMsg = newMsg + ex.Message + " ";
                }
                if (e.UpdatedItems.Count > 0)
                {
                    // Updated and original items are paired by index, so both lists must be in the
                    // same order. Items no longer included are deleted instead of updated.
                    for (int i = 0; i < e.UpdatedItems.Count; i++)
                    {
                        try
                        {
                            if (e.UpdatedItems[i].IsIncluded)
                            {
                                tagValDAO.Update(e.UpdatedItems[i], e.OriginalItems[i]);
                            }
                            else
                            {
                                tagValDAO.Delete(e.UpdatedItems[i]);
                            }                            
                        }
                        catch (Exception ex)
                        {
                            newMsg = newMsg + ex.Message + " ";
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(newMsg))
            {
                FlowFunctions.ShowErrorMessage(RadAjaxManager1, "Save incomplete. " + newMsg, true);
                // Any error keeps the window open so the user can see the message.
                doCloseWindow = false;
            }
        }     
    }
    #endregion
    
}
}
