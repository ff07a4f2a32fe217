namespace Flow
{
    public partial class Flow_ChannelManagement
    {
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;

        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;

        protected global::System.Web.UI.WebControls.Image Image1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Telerik.Web.UI.RadGrid RadGrid1;

        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

        protected global::System.Web.UI.WebControls.ObjectDataSource ChannelDataSource;

        protected global::Telerik.Web.UI.RadComboBox listDeletedChannels;

        protected global::System.Web.UI.WebControls.Button btnUndelete;

        protected global::System.Web.UI.WebControls.Button btnPermaDelete;

        protected global::System.Web.UI.WebControls.Label lbl_DefaultDelayValue;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divChannelCounts;

        protected global::System.Web.UI.WebControls.Literal lblEnabledCount;

        protected global::System.Web.UI.WebControls.Literal lblMaxCount;

        protected global::System.Web.UI.WebControls.ObjectDataSource delChannelSource;

        protected global::Telerik.Web.UI.RadCodeBlock codeBlockEnd;
    }
}
