namespace Flow
{
    public partial class flow_program_management
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::System.Web.UI.WebControls.ObjectDataSource ProgramDataSource;

        protected global::System.Web.UI.WebControls.ObjectDataSource ProgramRatingsDataSource;

        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;

        protected global::System.Web.UI.WebControls.Image Image1;

        protected global::Telerik.Web.UI.RadGrid RadGrid1;

        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

        protected global::Telerik.Web.UI.RadWindow RadWindowTagsEditor;

        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
    }
}
