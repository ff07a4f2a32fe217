namespace Flow
{

  public partial class flow_userAdd
  {
    protected global::Telerik.Web.UI.RadScriptBlock ScriptBlock1;
    protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
    protected global::System.Web.UI.WebControls.Panel Panel1;
    protected global::System.Web.UI.WebControls.TextBox txt_firstname;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_fname;
    protected global::System.Web.UI.WebControls.TextBox txt_lastname;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_lname;
    protected global::System.Web.UI.WebControls.TextBox txt_email;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_EmailRequired;
    protected global::System.Web.UI.WebControls.RegularExpressionValidator vld_email;
    protected global::System.Web.UI.WebControls.DropDownList drp_securityLevel;
    protected global::System.Web.UI.WebControls.Button btn_helpSecurity;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_userGroup;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl hubBody;
    protected global::System.Web.UI.WebControls.DropDownList drp_hub;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_hubRequired;
    protected global::System.Web.UI.WebControls.TextBox txt_login;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_loginRequired;
    protected global::System.Web.UI.WebControls.RegularExpressionValidator vld_loginRegEx;
    protected global::System.Web.UI.WebControls.CustomValidator vld_loginUnique;
    protected global::System.Web.UI.WebControls.DropDownList listLoginType;
    protected global::System.Web.UI.WebControls.DropDownList listLdapGroup;
    protected global::System.Web.UI.WebControls.TextBox txt_password;
    protected global::System.Web.UI.WebControls.TextBox txt_pwdConfirm;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_passwordReq;
    protected global::System.Web.UI.WebControls.RequiredFieldValidator vld_pwdConfirmReq;
    protected global::System.Web.UI.WebControls.CompareValidator vld_pwdMatch;
    protected global::System.Web.UI.WebControls.Button btn_newUser;
    protected global::System.Web.UI.WebControls.Label lbl_btnFeedback;
    protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
    protected global::Telerik.Web.UI.RadWindow SecurityHelpWindow;
    protected global::Telerik.Web.UI.RadInputManager RadInputManager1;
    protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;
    protected global::System.Web.UI.WebControls.Image Image1;
    protected global::System.Web.UI.WebControls.Panel upd_addUser;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_userAdded;
    protected global::System.Web.UI.WebControls.Label lblUserAdded;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_userNotAdded;
    protected global::System.Web.UI.WebControls.Label lbl_error;
  }

}
