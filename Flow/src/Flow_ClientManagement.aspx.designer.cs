namespace Flow
{
    public partial class flow_clientManagement
    {
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;

        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;

        protected global::System.Web.UI.WebControls.Image Image1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Telerik.Web.UI.RadButton btnIncludeInactive;

        protected global::Telerik.Web.UI.RadGrid RadGrid1;

        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

        protected global::System.Web.UI.WebControls.ObjectDataSource ClientDataSource;
    }
}
