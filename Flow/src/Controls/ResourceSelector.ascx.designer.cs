namespace Flow.Controls
{
    public partial class ResourceSelector
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl hdrList;
        protected global::System.Web.UI.WebControls.Literal lblList;
        protected global::Telerik.Web.UI.RadListBox listResources;
        protected global::System.Web.UI.WebControls.Panel panelThumb;
        protected global::System.Web.UI.WebControls.Image imgThumb;
        protected global::System.Web.UI.WebControls.SqlDataSource dataResources;
        protected global::Telerik.Web.UI.RadScriptBlock ScriptBlock1;
    }
}
