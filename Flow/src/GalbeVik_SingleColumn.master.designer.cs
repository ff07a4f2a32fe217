namespace Flow
{
    public partial class GalbeVik_SingleColumn
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead flow_head;
        protected global::System.Web.UI.HtmlControls.HtmlLink icon_control;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder head;
        protected global::System.Web.UI.HtmlControls.HtmlForm smc_form;
        protected global::Telerik.Web.UI.RadScriptManager sman;
        protected global::System.Web.UI.WebControls.Label lbl_title;
        protected global::System.Web.UI.WebControls.Label lbl_contextButtons;
        protected global::Flow.Controls.UtilityStatus.Summary uteSummary;
        protected global::System.Web.UI.WebControls.Image img_brandImage;
        protected global::System.Web.UI.WebControls.Label lbl_loginDetails;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder content_mainCol;
        protected global::System.Web.UI.WebControls.Image GalbeVikFooterLogo;
        protected global::System.Web.UI.WebControls.Label lbl_leftFooter;
        protected global::System.Web.UI.WebControls.Image CompanyLogo;
        protected global::System.Web.UI.WebControls.Label lbl_footerCopy;
    }
}
