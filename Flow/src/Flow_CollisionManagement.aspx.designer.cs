namespace Flow
{
    public partial class flow_collisionManagement
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;

        protected global::System.Web.UI.WebControls.Image Image1;

        protected global::Flow.Controls.Flow_ChannelSelector Flow_ChannelSelector1;

        protected global::System.Web.UI.WebControls.Panel panelControls;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_Edit;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl legendControls;

        protected global::Telerik.Web.UI.RadListBox listCollisions;

        protected global::System.Web.UI.WebControls.Panel panelSchedule;

        protected global::System.Web.UI.WebControls.Label lblScheduleDate;

        protected global::Flow.Controls.Talmevia_StandardScheduleView_V2 schd_preview;

        protected global::System.Web.UI.WebControls.ObjectDataSource CollisionDataSource;
    }
}
