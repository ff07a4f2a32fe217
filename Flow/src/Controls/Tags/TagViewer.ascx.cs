/*
 * A read-only list of tag values shown in a repeater. Tags can be supplied by the host; if they
 * are not, Rebind loads them at PreRender from TagValueDAO for the selected table and the record
 * or schedule id. When editing is allowed, the edit element calls the client function openEditTags
 * with the record and hub ids.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Flow.Common;
using Flow.FlowCode.Tag;

namespace Flow.Controls.Tags
{
    public partial class TagViewer : System.Web.UI.UserControl
    {
        #region Global Variables
        /// <summary>
        /// With the default None, LoadTags is never called unless the host picks a table.
        /// </summary>
        private TagValueDAO.SupportedTable _table = TagValueDAO.SupportedTable.None;
        private bool _editable = true;
        #endregion

        protected Repeater repeatItems;
        protected HtmlGenericControl editTags;

        #region Public Properties
        public bool IsEditAllowed
        {
            get { return _editable; }
            set { _editable = value; }
        }

        public int HubId
        {
            get;
            set;
        }
        public int RecordId
        {
            get;
            set;
        }
        public int ScheduleId
        {
            get;
            set;
        }
        public List<TagValue> Tags
        {
            get;
            set;
        }
        
        public TagValueDAO.SupportedTable SelectedTable
        {
            get { return _table; }
            set { _table = value; }
        }
        #endregion

        #region Page Events
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Binding happens at PreRender, so property values set during earlier page events are
        /// used.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            this.Rebind();

            this.editTags.Visible = IsEditAllowed;
            if (IsEditAllowed)
            {
                this.editTags.Attributes.Add("onclick", string.Format("openEditTags({0}, {1}, true); return false;", RecordId, HubId));
            }
        }
        #endregion

        #region Methods

        public void Rebind()
        {
            // Tags supplied by the host take precedence. Loading also needs a positive record or
            // schedule id. If Tags stays null, the repeater is bound to null.
            if (this.Tags == null)
            {
                if ((this.RecordId > 0 || this.ScheduleId > 0) && this.SelectedTable != TagValueDAO.SupportedTable.None)
                {
                    LoadTags();
                }
            }
            repeatItems.DataSource = this.Tags;
            repeatItems.DataBind();
        }

        protected void LoadTags()
        {
            // The DAO is disposed once the values are read. The display name setting decides how
            // the tag values are returned.
            using (TagValueDAO tagDAO = new TagValueDAO(this.SelectedTable, this.RecordId, this.ScheduleId))
            {
                this.Tags = tagDAO.GetTagValues(TagDAO.UseDisplayNames, false);
            }
        }
        #endregion

        /// <summary>
        /// Boolean values show a checkbox checked when IsTrue accepts the value. All other types
        /// show the HTML-encoded value in the label.
        /// </summary>
        protected void repeatItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            TagValue item = e.Item.DataItem as TagValue;
            bool isBool = item.DataType == TagDAO.DataTypeBoolean;

            // Setup loading Control (Repeater: lblValue AND chkValue)
            Label lbl = e.Item.FindControl("lblValue") as Label;
            lbl.Visible = !isBool;
            lbl.Text = FlowFunctions.GenerateWebText(Server.HtmlEncode(item.Value));

            CheckBox chk = e.Item.FindControl("chkValue") as CheckBox;
            chk.Visible = isBool;
            chk.Checked = isBool && TagValueDAO.IsTrue(item.Value);
        }

    }
}
