namespace Flow
{
    public partial class flow_home
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::System.Web.UI.WebControls.Label lbl_col1;

        protected global::System.Web.UI.WebControls.Label lbl_col2;

        protected global::System.Web.UI.Timer timerRefresh;

        protected global::Flow.Controls.Maintenance.Maintenance maintMessage;

        protected global::System.Web.UI.WebControls.Label lbl_channelControl;
    }
}
