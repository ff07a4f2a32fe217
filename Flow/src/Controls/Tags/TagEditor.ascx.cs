/*
 * A Telerik grid editor for a list of TagEditorItem rows taken from DataSource. When new data is
 * assigned and the user may edit, PreRender puts every row into edit mode and sets up the command
 * bar, module list and spell checker. On the next postback, Page_Load calls ProcessTags, which
 * compares each edited row with the grid's saved old values and raises TagsChanged with the new,
 * changed and original rows; the UpdateAll command raises SaveTags. Page_Init must run before
 * Page_Load, because ProcessTags relies on the IsEditable value set there. ItemDataBound fills
 * ControlsToSpellCheck, and SetupRadGrid1CommandItem later hands that list to the spell checker.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Collections.Specialized;
using Telerik.Web.UI;
using System.ComponentModel;
using Flow.FlowCode.Tag;
using Flow.Common;
using Flow.FlowCode.Logos;
using Flow.FlowCode;

namespace Flow.Controls.Tags
{
    public class TagEditor : System.Web.UI.UserControl
    {
        public bool ShowSaveButton = false;
        public bool ShowCancelButton = false;
        public bool ShowModuleList = false;
        /// <summary>
        /// Page_Init replaces this with the admin group check, so any value set before Init does
        /// not last.
        /// </summary>
        public bool IsEditable = false;
        /// <summary>
        /// Changes how ProcessTags handles rows with Id 0: resource rows are always reported as
        /// new, while other rows need a key and a data type.
        /// </summary>
        public bool IsResourceItem = true;
        public string HeaderText = "Dynamic Fields";
        public string Module = "";
        private bool isAdminUser = false;
        /// <summary>
        /// When true, rows whose key can't be edited show the raw Key as a tooltip on the key
        /// label.
        /// </summary>
        private bool UseDisplayNames = false;
        private TagDAO tDAO = new TagDAO();
        /// <summary>
        /// Client IDs of text-type value boxes, filled during ItemDataBound, cleared when
        /// DataSource is assigned, and copied into spellCheck by SetupRadGrid1CommandItem.
        /// </summary>
        private List<string> ControlsToSpellCheck = new List<string>();

        protected RadAjaxManagerProxy AjaxManagerProxy1;
        protected RadInputManager RadInputManager1;
        protected Flow.Controls.Spell.SpellLangMenu spellLangMenu;
        protected RadSpell spellCheck;
        protected RadGrid RadGrid1;
        protected ObjectDataSource DataTypeDataSource;
        protected ObjectDataSource ModuleDataSource;

        /// <summary>
        /// The setter turns on scrolling only for a non-empty unit above zero. For example,
        /// Unit.Pixel(0) turns scrolling off and leaves the stored height as it was, and the getter
        /// still returns that stored height.
        /// </summary>
        public Unit ScrollHeight
        {
            set
            {
                if (value != Unit.Empty && value.Value > 0)
                {
                    this.RadGrid1.ClientSettings.Scrolling.ScrollHeight = value;
                    this.RadGrid1.ClientSettings.Scrolling.AllowScroll = true;
                }
                else
                {
                    this.RadGrid1.ClientSettings.Scrolling.AllowScroll = false;
                }
            }
            get { return this.RadGrid1.ClientSettings.Scrolling.ScrollHeight; }
        }
        private object _dataItem;
        /// <summary>
        /// Set by the DataSource setter; RadGrid1_PreRender only opens the rows for editing and
        /// configures the command item while this is true.
        /// </summary>
        private bool newData = false;
        /// <summary>
        /// Assigning this rebinds the grid, which pulls the value back through
        /// RadGrid1_NeedDataSource. Because it touches RadGrid1, it can only be set once the child
        /// controls exist.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay)]
        public object DataSource
        {
            get { return _dataItem; }
            set
            {
                _dataItem = value;
                this.newData = true;
                this.ControlsToSpellCheck = new List<string>();
                this.RadGrid1.Rebind();
            }
        }

        #region Page Control Events
        /// <summary>
        /// Runs the login and view-access check, then sets both IsEditable and isAdminUser from the
        /// admin group check.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFVEW");
            IsEditable = isAdminUser = UserAuthenticationHelper.CheckGroupAccess("INFADM");
            UseDisplayNames = TagDAO.UseDisplayNames;
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // On postback the edited values are read here, before later handlers rebind the grid
            // and replace the edit items.
            if (IsPostBack)
            {
                ProcessTags();
            }
            else
            {
                spellCheck.DictionaryLanguage = TalmeviaPreferencesStatic.PreferenceString("LanguageSpell");
            }
            // Edit distance and provider are set on every request; the dictionary language is set
            // only on the first load.
            spellCheck.EditDistance = TalmeviaPreferencesStatic.SpellEditDistance;
            spellCheck.SpellCheckProvider = TalmeviaPreferencesStatic.SpellingProvider;
        }

        protected void RadGrid1_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            RadGrid1.DataSource = DataSource;
        }

        /// <summary>
        /// Configures each data row in one of two ways. Rows in edit mode get editors chosen by key
        /// and type editability and by data type. All other rows get a read-only label or a
        /// disabled checkbox.
        /// </summary>
        protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridEditableItem editedItem = e.Item as GridEditableItem;
                TagEditorItem tagItem = (e.Item as GridDataItem).DataItem as TagEditorItem;

                Label lbl = null;

                e.Item.Attributes.Add("module", tagItem.ModuleName);

                // The txtCnt control is shown only for number and text types, in both edit and
                // read-only rows.
                if (tagItem.DataType == TagDAO.DataTypeNumber || tagItem.DataType == TagDAO.DataTypeText)
                {
                    editedItem.FindControl("txtCnt").Visible = true;
                }

                if (e.Item is GridEditableItem && e.Item.IsInEditMode)
                {
                    editedItem.FindControl("lblKey").Visible = !tagItem.IsKeyEditable;
                    editedItem.FindControl("txtKey").Visible = tagItem.IsKeyEditable;
                    editedItem.FindControl("lblType").Visible = !tagItem.IsDataTypeEditable;

                    DropDownList type = editedItem.FindControl("listType") as DropDownList;
                    if (type != null)
                    {
                        type.Visible = tagItem.IsDataTypeEditable;
                        if (tagItem.IsDataTypeEditable)
                        {
                            // When the type can be chosen, the "logo" option is removed, so a row
                            // whose type is editable can't be switched to the logo type.
                            ListItem item = type.Items.FindByValue("logo");
                            if (item != null)
                                type.Items.Remove(item);
                        }
                    }

                    if (!tagItem.IsKeyEditable && UseDisplayNames)
                    {
                        (editedItem.FindControl("lblKey") as Label).ToolTip = tagItem.Key;
                    }

                    // A checkbox is visible when the type is editable or the type is boolean. For
                    // example, an editable text row gives Visible true, Checked false and CssClass
                    // "xChk noDisplay", while a fixed boolean row gives "xChk" and is checked when
                    // IsTrue accepts the value.
                    CheckBox chk = (editedItem.FindControl("chkValue") as CheckBox);
                    chk.Visible = tagItem.IsDataTypeEditable || tagItem.DataType == TagDAO.DataTypeBoolean;
                    chk.Checked = tagItem.DataType == TagDAO.DataTypeBoolean && TagValueDAO.IsTrue(tagItem.Value);
                    chk.CssClass = "xChk" + (tagItem.IsDataTypeEditable && tagItem.DataType != TagDAO.DataTypeBoolean ? " noDisplay" : "");

                    TextBox txt = (editedItem.FindControl("txtValue") as TextBox);
                    if (txt != null)
                    {
                        txt.TextMode = tagItem.DataType == TagDAO.DataTypeNumber ? TextBoxMode.SingleLine : TextBoxMode.MultiLine;
                        
                        // Line count
                        int numLines = 1;
                        // Height grows with the number of line feeds: "a\nb\nc" gives 3 lines and
                        // 45 units. Twelve or more lines reach the 180 cap.
                        if (!string.IsNullOrEmpty(tagItem.Value))
                            foreach (char c in tagItem.Value)
                                if (c == '\n')
                                    numLines += 1;
                        txt.Height = new Unit(Math.Min(numLines * 15, 180)); // Arbitrary max height

                        // Hide value for Boolean and Logo data types
                        if (tagItem.DataType == TagDAO.DataTypeBoolean || tagItem.DataType == TagDAO.DataTypeLogo)
                        {
                            // Hiding control now...
                            txt.CssClass = "noDisplay";
                        }

                        // Store control info to be spell checked
                        if (tagItem.DataType == TagDAO.DataTypeText && !this.ControlsToSpellCheck .Contains(txt.ClientID))
                        {
                            this.ControlsToSpellCheck.Add(txt.ClientID);
                        }
                    }

                    if (tagItem.DataType == TagDAO.DataTypeLogo)
                    {
                        // The logo tree is filled from the folder named by the tag key, and the
                        // node whose id equals the stored value is preselected. If no node
                        // matches, nothing is selected.
                        RadDropDownTree tree = editedItem.FindControl("treeList") as RadDropDownTree;
                        if (tree != null)
                        {
                            tree.Visible = true;
                            LogoMediaDAO dao = new LogoMediaDAO();
                            FolderFileCollection list = dao.GetLogoListByFolder(tagItem.Key);
                            tree.DataSource = list.Items;
                            tree.DataBind();

                            FolderFile ff = list.FindItemById(tagItem.Value);
                            if (ff != null)
                            {
                                tree.SelectedValue = ff.Value;
                            }

                            tree.FullPathDelimiter = FolderFile.FolderDelimiter;
                            tree.TextMode = LogoMediaDAO.DisplayFullPath ? DropDownTreeTextMode.FullPath : DropDownTreeTextMode.Default;
                        }
                    }

                    // Only one of the two images stays visible: imgIn is hidden when the row is
                    // included, and imgOut when it is not.
                    Image imgIncluded = editedItem.FindControl("imgIn") as Image;
                    if (tagItem.IsIncluded)
                    {
                        imgIncluded.Style.Add("display", "none");
                    }
                    imgIncluded = editedItem.FindControl("imgOut") as Image;
                    if (!tagItem.IsIncluded)
                    {
                        imgIncluded.Style.Add("display", "none");
                    }
                }
                else
                {
                    // Same visibility rule as the edit branch, but disabled. The noDisplay class
                    // is used alone, without the xChk prefix.
                    CheckBox chk = (editedItem.FindControl("chkValue") as CheckBox);
                    chk.Visible = tagItem.IsDataTypeEditable || tagItem.DataType == TagDAO.DataTypeBoolean;
                    chk.Checked = tagItem.DataType == TagDAO.DataTypeBoolean && TagValueDAO.IsTrue(tagItem.Value);
                    chk.CssClass = tagItem.IsDataTypeEditable && tagItem.DataType != TagDAO.DataTypeBoolean ? "noDisplay" : "";
                    chk.Enabled = false;

                    lbl = editedItem.FindControl("lblValue") as Label;
                    // The label is shown only where the checkbox is hidden. The value is
                    // HTML-encoded before GenerateWebText formats it.
                    lbl.Visible = !chk.Visible;
                    lbl.Text = FlowFunctions.GenerateWebText(Server.HtmlEncode(tagItem.Value));
                }
            }
        }

        /// <summary>
        /// Only file nodes can be checked in the logo tree; folder nodes stay uncheckable.
        /// </summary>
        protected void logoTree_NodeDataBound(object sender, Telerik.Web.UI.DropDownTreeNodeDataBoundEventArguments e)
        {
            bool isFile = (e.DropDownTreeNode.DataItem as FolderFile).IsFile;
            e.DropDownTreeNode.Checkable = isFile;
        }
        #endregion

        #region Custom/Local Methods
        /// <summary>
        /// Reads each edit item in three ways: identity fields from DataKeyValues, edited fields
        /// from ExtractValuesFromItem, and prior fields from SavedOldValues. Rows with Id 0 go to
        /// NewItems. Stored rows go to ChangedItems, with a matching entry in OriginalItems at the
        /// same index, only when their value, data type or inclusion differs.
        /// </summary>
        private void ProcessTags()
        {
            if (!IsEditable)
                return;

            List<TagEditorItem> NewItems = new List<TagEditorItem>();
            List<TagEditorItem> ChangedItems = new List<TagEditorItem>();
            List<TagEditorItem> OriginalItems = new List<TagEditorItem>();

            foreach (GridDataItem item in RadGrid1.EditItems)
            {
                // In-place editing uses the row itself; other edit modes use the row's separate
                // edit form item.
                GridEditableItem editedItem = item.OwnerTableView.EditMode == GridEditMode.InPlace ? item : item.EditFormItem;
                Hashtable newValues = new Hashtable();
                editedItem.OwnerTableView.ExtractValuesFromItem(newValues, editedItem);

                TagEditorItem newItem = new TagEditorItem();
                newItem.Id = Convert.ToInt32(((Hashtable)editedItem.OwnerTableView.DataKeyValues[editedItem.ItemIndex])["Id"]);
                newItem.TagId = Convert.ToInt32(((Hashtable)editedItem.OwnerTableView.DataKeyValues[editedItem.ItemIndex])["TagId"]);
                newItem.Key = Convert.ToString(((Hashtable)editedItem.OwnerTableView.DataKeyValues[editedItem.ItemIndex])["Key"]);
                newItem.IsKeyEditable = Convert.ToBoolean(((Hashtable)editedItem.OwnerTableView.DataKeyValues[editedItem.ItemIndex])["IsKeyEditable"]);
                newItem.Value = Convert.ToString(newValues["Value"]);
                newItem.DataType = Convert.ToString(newValues["DataType"]);
                newItem.IsIncluded = Convert.ToBoolean(newValues["IsIncluded"]);
                // Boolean values on both sides are rewritten to "True" or "False" using IsTrue, so
                // two spellings that IsTrue treats alike do not count as a change.
                if (newItem.DataType == TagDAO.DataTypeBoolean)
                {
                    newItem.Value = TagValueDAO.IsTrue(newItem.Value) ? "True" : "False";
                }

                TagEditorItem oldItem = new TagEditorItem();
                oldItem.Id = newItem.Id;
                oldItem.TagId = newItem.TagId;
                oldItem.Key = newItem.Key;
                oldItem.IsKeyEditable = newItem.IsKeyEditable;
                oldItem.Value = Convert.ToString(editedItem.SavedOldValues["Value"]);
                oldItem.DataType = Convert.ToString(editedItem.SavedOldValues["DataType"]);
                oldItem.IsIncluded = Convert.ToBoolean(editedItem.SavedOldValues["IsIncluded"]);
                // Keep track of original value for update/Record by Record
                string OriginalValue = oldItem.Value;
                if (oldItem.DataType == TagDAO.DataTypeBoolean)
                {
                    oldItem.Value = TagValueDAO.IsTrue(oldItem.Value) ? "True" : "False";
                }

                // An Id of 0 marks a row with no stored value yet.
                if (oldItem.Id == 0)
                {
                    // For resource items, an unticked new row is forced to included with an empty
                    // value. It is then always added to NewItems. For example, Id 0 with
                    // IsIncluded false becomes IsIncluded true and Value "".
                    if (this.IsResourceItem && !newItem.IsIncluded)
                    {
                        newItem.IsIncluded = true;
                        newItem.Value = "";
                    }
                    if (newItem.IsIncluded)
                    {
                        if (string.IsNullOrEmpty(oldItem.Key))
                        {
                            newItem.Key = Convert.ToString(newValues["Key"]);
                        }
                        if (string.IsNullOrEmpty(newItem.DataType))
                        {
                            newItem.DataType = Convert.ToString(newValues["DataType"]);
                        }

                        if (this.IsResourceItem)
                        {
                            NewItems.Add(newItem);
                        }
                        else
                        {
                            // Outside resource items, a new row is kept only when it has a
                            // non-blank key and a data type.
                            if (!string.IsNullOrWhiteSpace(newItem.Key) && !string.IsNullOrEmpty(newItem.DataType))
                            {
                                NewItems.Add(newItem);
                            }
                        }
                    }
                }
                else
                {
                    // Changes to the key alone do not put a stored row into ChangedItems.
                    if (newItem.Value != oldItem.Value || newItem.DataType != oldItem.DataType || newItem.IsIncluded != oldItem.IsIncluded)
                    {
                        // Need to store original value if this is an [update/Record by Record]
                        oldItem.Value = OriginalValue;

                        ChangedItems.Add(newItem);
                        OriginalItems.Add(oldItem);
                    }

                }
            }
            
            // TagsChanged is raised only when there is at least one new or changed row.
            if (NewItems.Count > 0 || ChangedItems.Count > 0)
                this.OnTagsChanged(new TagsChangedEventArgs(NewItems, ChangedItems, OriginalItems));
        }

        /// <summary>
        /// The order matters here. RadGrid1_EditAllNow rebinds, which runs ItemDataBound in edit
        /// mode and fills ControlsToSpellCheck, and only then does SetupRadGrid1CommandItem pass
        /// that list to the spell checker.
        /// </summary>
        protected void RadGrid1_PreRender(object sender, EventArgs e)
        {
            RadGrid theGrid = sender as RadGrid;
            if (newData)
            {
                this.RadGrid1_EditAllNow();
                this.SetupRadGrid1CommandItem(theGrid);
            }
        }

        /// <summary>
        /// Only the first command item is configured. The save and cancel buttons depend on
        /// IsEditable and their Show flags. The module combo is preselected with Module. The spell
        /// button appears only when editing is allowed and at least one text field was collected.
        /// </summary>
        protected void SetupRadGrid1CommandItem(RadGrid theGrid)
        {
            GridItem[] commandItems = theGrid.MasterTableView.GetItems(GridItemType.CommandItem);
            if (commandItems != null && commandItems.GetLength(0) > 0)
            {
                GridCommandItem gridCommandItem = (GridCommandItem)theGrid.MasterTableView.GetItems(GridItemType.CommandItem)[0];

                GridExtend.EnableCommandItemWebControl(gridCommandItem, "btnSaveAll", this.IsEditable, this.ShowSaveButton);
                GridExtend.EnableCommandItemWebControl(gridCommandItem, "btnCancelAll", this.IsEditable, this.ShowCancelButton);

                RadComboBox combo = gridCommandItem.FindControl("listModules") as RadComboBox;
                combo.SelectedValue = Module;
                combo.Visible = this.ShowModuleList;

                // Spell checker control
                this.spellCheck.Enabled = this.IsEditable;
                this.spellCheck.IsClientID = true;
                this.spellCheck.ControlsToCheck = ControlsToSpellCheck.ToArray();
                gridCommandItem.FindControl("spellButtonNew").Visible = this.IsEditable && ControlsToSpellCheck.Count > 0;
            }
        }
        /// <summary>
        /// Edit indexes are always cleared first. If the user can't edit or there is no data, the
        /// grid is left with no rows in edit mode. Otherwise every current master row index is
        /// marked and the grid rebinds, so rows must already be bound for the count to be right.
        /// </summary>
        private void RadGrid1_EditAllNow()
        {
            RadGrid1.EditIndexes.Clear();

            if (!IsEditable || this.DataSource == null)
                return;

            for (int i = 0; i < RadGrid1.MasterTableView.Items.Count; i++)
                RadGrid1.EditIndexes.Add(new int[] { i });

            RadGrid1.Rebind();
        }

        protected void RadGrid1_ItemCommand(object sender, GridCommandEventArgs e)
        {
            // Only UpdateAll has an effect; it raises SaveTags so the host can save. All other
            // commands are ignored here.
            switch (e.CommandName)
            {
                case "UpdateAll":
                    this.OnSaveTags(new EventArgs());
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Events
        public delegate void TagsChangedEventHandler(object sender, TagsChangedEventArgs e);

        /// <summary>
        /// Event raised when a tag in the list is changed.
        /// </summary>
        public event TagsChangedEventHandler TagsChanged;

        /// <summary>
        /// Raises the TagsChanged Event.
        /// </summary>
        protected virtual void OnTagsChanged(TagsChangedEventArgs e)
        {
            // With no subscribers, raising the event does nothing.
            if (TagsChanged != null)
                TagsChanged(this, e);
        }

        /// <summary>
        /// Event raised when the tags are to be saved.
        /// </summary>
        public event EventHandler SaveTags;

        /// <summary>
        /// Raises the SaveTags Event.
        /// </summary>
        protected virtual void OnSaveTags(EventArgs e)
        {
            if (SaveTags != null)
                SaveTags(this, e);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Puts the DataSource object, as it stands, under "TagValueList" for two-way binding. Grid
        /// edits reach the host only through TagsChanged.
        /// </summary>
        public void ExtractValues(IOrderedDictionary dictionary)
        {
            dictionary["TagValueList"] = this.DataSource;
        }
        #endregion
    }

    /// <summary>
    /// UpdatedItems and OriginalItems are filled together by ProcessTags, so the same index in each
    /// refers to the same row.
    /// </summary>
    public class TagsChangedEventArgs
    {
        List<TagEditorItem> _new;
        List<TagEditorItem> _changed;
        List<TagEditorItem> _original;

        public TagsChangedEventArgs(List<TagEditorItem> newItems, List<TagEditorItem> updatedItems, List<TagEditorItem> originalItems)
        {
            this._new = newItems;
            this._changed = updatedItems;
            this._original = originalItems;
        }

        public List<TagEditorItem> NewItems
        {
            get { return _new; }
            set { _new = value; }
        }
        public List<TagEditorItem> UpdatedItems
        {
            get { return _changed; }
            set { _changed = value; }
        }
        public List<TagEditorItem> OriginalItems
        {
            get { return _original; }
            set { _original = value; }
        }
    }
}
