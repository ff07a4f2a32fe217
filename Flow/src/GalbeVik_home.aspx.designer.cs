namespace Flow
{
    public partial class default_home
    {
        protected global::System.Web.UI.WebControls.Panel panelLogin;
        protected global::System.Web.UI.WebControls.TextBox txt_username;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_username;
        protected global::System.Web.UI.WebControls.TextBox txt_password;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_password;
        protected global::Flow.Controls.WarnWhenCapsLockIsOn WarnOnYourName;
        protected global::Telerik.Web.UI.RadButton btnLogin;
        protected global::System.Web.UI.WebControls.Label lbl_feedback;
        protected global::System.Web.UI.WebControls.HiddenField hdnLogOut;
        protected global::System.Web.UI.WebControls.Image img_whitebrand;
    }
}
