namespace Flow.Controls
{
    public partial class SerialControl
    {
        protected global::Telerik.Web.UI.RadWindowManager rad_windowManager;
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_status;
        protected global::System.Web.UI.WebControls.Label lbl_serial;
        protected global::System.Web.UI.WebControls.Label lbl_serialStatus;
        protected global::System.Web.UI.WebControls.Label lbl_expiry;
        protected global::System.Web.UI.WebControls.Label lbl_option;
        protected global::System.Web.UI.WebControls.Label lbl_features;
        protected global::System.Web.UI.WebControls.Label lbl_channels;
        protected global::Telerik.Web.UI.RadButton btn_revokeSerial;
        protected global::Telerik.Web.UI.RadButton btn_newSerial;
        protected global::System.Web.UI.WebControls.Label lbl_feedback;
        protected global::System.Web.UI.WebControls.TextBox txt_serial;
        protected global::Telerik.Web.UI.RadButton btn_registerNewSerial;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
    }
}
