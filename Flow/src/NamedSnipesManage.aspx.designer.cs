namespace Flow
{
    public partial class NamedSnipesManage
    {
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;

        protected global::System.Web.UI.WebControls.Image Image2;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::System.Web.UI.WebControls.ObjectDataSource ClientDataSource;

        protected global::System.Web.UI.WebControls.Literal lblSnipeCnt;

        protected global::Telerik.Web.UI.RadGrid RadGrid1;

        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

        protected global::Telerik.Web.UI.RadScriptBlock ScriptBlock1;
    }
}
