/*
 * Lists resources from a database table named by ResourceTableName, with optional thumbnails and a
 * preview image, and raises ResourceChanged with the chosen row's ID, text and two flags. Rebind
 * calls loadList, which builds the SELECT command, binds the list and restores the previous
 * selection through the SelectedResourceId setter. That setter also updates the preview URL and
 * scrolls the list on the client. While binding, resourceList_ItemDataBound copies each row's
 * nextTags and countdown flag into item attributes, and list_OnSelectedIndexChanged reads them
 * back when raising the event. The preview toggle survives postbacks through control state, while
 * the thumbnail toggle and countdown support are plain fields that start over on each request.
 */
namespace Flow.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Flow.Common;
    using Flow.FlowCode;
    using Telerik.Web.UI;

    public delegate void ResourceChangedEventHandler(object sender, ResourceChangedEventArgs e);

    /// <summary>
    /// Carries the selected resource's ID and display text plus two flags taken from list item
    /// attributes; the two-argument constructor leaves both flags false.
    /// </summary>
    public class ResourceChangedEventArgs
    {
        private int _resourceId = 0;
        private string _resourceName = "";
        private bool _nextTags = false;
        private bool _countDown = false;

        public ResourceChangedEventArgs(int resourceId, string resourceName)
        {
            _resourceId = resourceId;
            _resourceName = resourceName;
        }

        public ResourceChangedEventArgs(int resourceId, string resourceName, bool hasNextTags,bool hasCountDown=false)
        {
            _resourceId = resourceId;
            _resourceName = resourceName;
            _nextTags = hasNextTags;
            _countDown = hasCountDown;
        }

        public string ResourceName
        {
            get { return _resourceName; }
            set { _resourceName = value; }
        }

        public int ResourceId
        {
            get { return _resourceId; }
            set { _resourceId = value; }
        }

        public Boolean HasNextTags
        {
            get { return _nextTags; }
            set { _nextTags = value; }
        }

        public Boolean HasCountdown
        {
            get { return _countDown; }
            set { _countDown = value; }
        }
    }

    public partial class ResourceSelector : System.Web.UI.UserControl
    {
        /// <summary>
        /// Names the table that loadList queries; a blank value makes loadList do nothing. The
        /// value "bug" turns on countdown support, "snipe" drops the channel filter and "lower3rd"
        /// adds the scene exclusions.
        /// </summary>
        public string ResourceTableName { get; set; }

        private bool _isPreviewEnabled = true;
        private bool textOnlyResourceList = true;
        private bool supportsCountdowns = false;
        /// <summary>
        /// Increases once per bound item: odd counts get "regItem" and even counts get "altItem".
        /// </summary>
        private int rowCount = 0;

        public Telerik.Web.UI.RadListBoxItem SelectedItem
        {
            get { return listResources.SelectedItem; }
        }

        public bool IsPreviewEnabled
        {
            get { return _isPreviewEnabled; }
        }

        /// <summary>
        /// The getter returns "0" when nothing is selected, and the setter treats "0" as clearing
        /// the selection.
        /// </summary>
        public string SelectedResourceId
        {
            get
            {
                if (listResources.SelectedItem != null)
                    return listResources.SelectedItem.Value;
                else
                    return "0";
            }
            set
            {
                // The selection is cleared first, so an ID that is blank, "0" or not in the list
                // leaves nothing selected and hides the preview.
                listResources.ClearSelection();
                if (!String.IsNullOrWhiteSpace(value) && value != "0")
                {
                    RadListBoxItem item = listResources.FindItemByValue(value);
                    if (item != null)
                    {
                        item.Selected = true;
                        imgThumb.ImageUrl = String.Format("../GetResourceImage.ashx?type=scene&rn={0}&id={1}", ResourceTableName, value);
                        // Queues client script to run when the AJAX response arrives, so the page
                        // must host a RadAjaxManager.
                        RadAjaxManager.GetCurrent(Page).ResponseScripts.Add("listMan.ScrollToSelected();");
                    }
                }
                // The preview is shown only when previews are enabled and an item is actually
                // selected.
                panelThumb.Visible = (IsPreviewEnabled && (listResources.SelectedItem != null));
            }
        }

        public Unit ListHeight
        {
            get { return listResources.Height; }
            set { listResources.Height = value; }
        }

        public Unit Width
        {
            get { return listResources.Width; }
            set
            {
                listResources.Width = value;
                // The preview panel is kept the same width as the list.
                panelThumb.Width = value;
            }
        }

        public string EmptyMessage
        {
            get { return listResources.EmptyMessage; }
            set { listResources.EmptyMessage = value; }
        }

        public string ListHeaderText
        {
            get { return lblList.Text; }
            set
            {
                lblList.Text = value;
                // The header element is hidden whenever the text is blank.
                hdrList.Visible = !String.IsNullOrWhiteSpace(value);
            }
        }

        public void ClearSelection()
        {
            listResources.ClearSelection();
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Registering for control state makes the page call SaveControlState and
            // LoadControlState, which carry the preview flag across postbacks.
            Page.RegisterRequiresControlState(this);

            // The preference seeds the preview flag only on the first load; on postbacks the value
            // restored from control state is used instead.
            if (!IsPostBack)
            {
                _isPreviewEnabled = TalmeviaPreferencesStatic.PreferenceBool("IsResourcePreviewEnabled");
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        public void Rebind()
        {
            loadList();
        }

        protected void loadList()
        {
            if (!String.IsNullOrWhiteSpace(ResourceTableName))
            {
                if (ResourceTableName == "bug")
                {
                    // Only this table's query selects the hasCountdown column, and ItemDataBound
                    // reads that column only when this flag is set.
                    supportsCountdowns = true;
                }
                // The selection is saved before DataBind replaces the items, then restored below.
                string selectedId = listResources.SelectedValue;
                int channelId;
                // A missing or non-numeric session channel leaves channelId at 0.
                int.TryParse(Convert.ToString(Session["currentChannel"]), out channelId);
                // The channel clause ends in AND so that it joins the availability test. For
                // channel 3 the WHERE reads "`channelID`=3 AND `available`=1"; for snipe it starts
                // directly at `available`=1.
                string where = ResourceTableName == "snipe" ? "" : String.Format("`channelID`={0} AND", channelId);
                string sponsorExcluded = ResourceTableName == "lower3rd" ? "AND `scene` <> 'L3Sponsor' AND `scene` <> 'SnipeSponsor'" : "";
                // Text-only mode keeps a thumbnail column in the result but returns NULL for it
                // instead of the stored image.
                string thumbField = textOnlyResourceList ? ", NULL AS 'thumbnail'" : ", `thumbnail`";
                if (supportsCountdowns)
                {
                    thumbField = thumbField + ", `hasCountdown`";
                }
                dataResources.SelectCommand = String.Format("SELECT `ID`, `scene`, `tagCount` AS fieldCnt, `nextTags`, `gearsTimestamp` {2} FROM `{0}` WHERE {1} `available`=1 {3} ORDER BY `scene`;",
                    ResourceTableName, where, thumbField, sponsorExcluded);
                listResources.DataBind();
                // Restoring the selection through the setter also refreshes the preview image and
                // its visibility.
                SelectedResourceId = selectedId;
            }
        }

        /// <summary>
        /// Turns DBNull into null and passes every other value through unchanged.
        /// </summary>
        protected object ProcessThumb(Object data)
        {
            if (data == System.DBNull.Value)
                return null;

            return data;
        }

        protected void resourceList_ItemDataBound(object sender, RadListBoxItemEventArgs e)
        {
            Boolean hasCountDown = false;
            if (supportsCountdowns)
            {
                hasCountDown = Convert.ToBoolean(((DataRowView)e.Item.DataItem)["hasCountdown"]);
                if (hasCountDown)
                {
                    e.Item.FindControl("lblCountdown").Visible = true;
                }
            }
            // The flags are stored on the item as strings so the selection handler can parse them
            // back with Convert.ToBoolean without going back to the data source.
            e.Item.Attributes["nextTags"] = ((DataRowView)e.Item.DataItem)["nextTags"].ToString();
            e.Item.Attributes["hasCountdown"] = hasCountDown.ToString();
            // Row styles alternate on the running count of bound items.
            rowCount++;
            ((WebControl)e.Item.FindControl("panelItem")).CssClass = (rowCount % 2 == 0) ? "altItem" : "regItem";
            e.Item.FindControl("img_bugs").Visible = !textOnlyResourceList;
        }

        protected void chkShowThumbs_Changed(object sender, EventArgs e)
        {
            // An unchecked box means text-only. The list reloads at once, because this flag only
            // changes the query that loadList builds.
            textOnlyResourceList = !(sender as System.Web.UI.ICheckBoxControl).Checked;
            loadList();
        }

        protected void chkShowPreview_Changed(object sender, EventArgs e)
        {
            // Only panel visibility changes here; the new flag reaches the next request through
            // control state.
            _isPreviewEnabled = (sender as System.Web.UI.ICheckBoxControl).Checked;
            panelThumb.Visible = IsPreviewEnabled;
        }

        /// <summary>
        /// Keeps the checkbox in step with the flag, whether it came from the preference, control
        /// state or a toggle.
        /// </summary>
        protected void chkShowPreview_PreRender(object sender, EventArgs e)
        {
            (sender as System.Web.UI.WebControls.CheckBox).Checked = IsPreviewEnabled;
        }

        protected void list_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Assigning the value runs the setter, which refreshes the preview and the scroll
            // position.
            SelectedResourceId = listResources.SelectedValue;
             // The event is raised only when an item is selected; its flags are parsed from the
             // attribute strings written at bind time.
             if (listResources.SelectedItem != null)
                 OnResourceChanged(new ResourceChangedEventArgs(Convert.ToInt32(listResources.SelectedItem.Value),
                     listResources.SelectedItem.Text, Convert.ToBoolean(listResources.SelectedItem.Attributes["nextTags"]),Convert.ToBoolean(listResources.SelectedItem.Attributes["hasCountdown"])));
        }

        #region Event Firer
        public event ResourceChangedEventHandler ResourceChanged;

        protected virtual void OnResourceChanged(ResourceChangedEventArgs e)
        {
            // With no subscribers nothing is raised.
            if (ResourceChanged != null)
                ResourceChanged(this, e);
        }
        #endregion

        #region IStateManager
        /// <summary>
        /// Returns a Pair of base state and dictionary when the base has state, and the dictionary
        /// alone otherwise; LoadControlState tells the two shapes apart by testing for Pair.
        /// </summary>
        protected override Object SaveControlState()
        {
            object baseState = base.SaveControlState();
            Dictionary<string, object> customState = new Dictionary<string, object>();
            customState.Add("IsPreviewEnabled", IsPreviewEnabled);
            if (baseState != null)
            {
                return new Pair(baseState, customState);
            }

            return customState;
        }

        protected override void LoadControlState(Object state)
        {
            if (state != null)
            {
                object customState;
                Pair p = state as Pair;
                if (p != null)
                {
                    base.LoadControlState(p.First);
                    customState = p.Second;
                }
                else
                {
                    customState = state;
                }
                // SaveControlState always adds the IsPreviewEnabled entry, so the lookup finds it.
                Dictionary<string, object> stateDict = (Dictionary<string, object>)customState;
                _isPreviewEnabled = Convert.ToBoolean(stateDict["IsPreviewEnabled"]);
            }
        }
        #endregion
    }
}
