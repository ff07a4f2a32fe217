using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Text;
using Flow.Data;
using Flow.Common.Ldap;
using Flow.Common;
using System.Collections.Generic;
using Flow.FlowCode;

namespace Flow
{


  public partial class flow_userAdd : System.Web.UI.Page
  {

    /// <summary>
    /// Placeholder text and value for the group list; vld_userGroup treats this value as nothing
    /// chosen.
    /// </summary>
    protected const string SelectOne = "[choose from below]";
    private bool useLdap = false;

    protected void Page_Load(object sender, System.EventArgs e)
    {

      // Authenticate and check user access
      UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "SYSADM");
      TalmeviaHelper.SetTitle("Add Users", Page);

      // Check to see if the active directory features are in use
      FlowPreferences prefs = new FlowPreferences(false);
      useLdap = prefs.PreferenceKeyBool("LDAPuse");

      // add the subnavbar
      Label lblButt = new Label();
      lblButt = (Label)this.Master.FindControl("lbl_contextButtons");
      string[] labelTxt = { "View / Manage Users" };
      string[] pages = { "flow_userManagement.aspx" };
      lblButt.Text = TalmeviaHelper.SubNavButton(labelTxt, pages, "flow_navButton");

      this.SecurityHelpWindow.OpenerElementID = this.btn_helpSecurity.ClientID;


      if (!IsPostBack)
      {
        // Initializations
        this.txt_password.Attributes.Add("onkeyup", "CheckPwds()");
        this.txt_pwdConfirm.Attributes.Add("onkeyup", "CheckPwds()");

        // load DropDownLists
        FlowUserDAO theUserDAO = new FlowUserDAO();
        // AppendDataBoundItems below keeps this placeholder ahead of the bound groups instead of
        // DataBind replacing it.
        drp_securityLevel.Items.Add(new ListItem(SelectOne, SelectOne));
        drp_securityLevel.DataSource = theUserDAO.GetUserGroupList(false);
        drp_securityLevel.DataTextField = "grp_description";
        drp_securityLevel.DataValueField = "grp_groupname";
        drp_securityLevel.AppendDataBoundItems = true;
        drp_securityLevel.DataBind();
        this.vld_userGroup.InitialValue = SelectOne;

        // Only users in the all-hubs hub get a "-1" placeholder, which vld_hubRequired rejects;
        // other users start with the first bound hub already selected.
        bool allowHubMoves = FlowUser.CurrentUserHubId == HubDAO.AllHubsId;
        HubDAO theHubDAO = new HubDAO();

        if (allowHubMoves)
        {
          drp_hub.Items.Add(new ListItem(SelectOne, "-1"));
        }

        drp_hub.DataSource = theHubDAO.GetHubDropDownList(allowHubMoves);
        drp_hub.DataTextField = "hubName";
        drp_hub.DataValueField = "hubId";
        drp_hub.AppendDataBoundItems = true;
        drp_hub.DataBind();

        vld_hubRequired.InitialValue = "-1";

        EnableAutoGenerateLogin();

        txt_firstname.Focus();

        listLdapGroup.DataBind();
        listLoginType.DataBind();
      }
      else
      {
        // on postback, prepare fields for access

        txt_firstname.Text = txt_firstname.Text.Trim();
        txt_lastname.Text = txt_lastname.Text.Trim();

        // if no login name is supplied, build one from the names; normalize to all lower case
        if (txt_login.Text == string.Empty)
        {
          // Page_Load runs before the button and TextChanged handlers, so the validators see the
          // generated login. Example: "Ann" and "Lee" give "ALee", lowercased below to "alee"; an
          // empty first name leaves just the last name.
          string loginName = txt_lastname.Text;
          if (txt_firstname.Text != string.Empty)
          {
            loginName = txt_firstname.Text.Substring(0, 1) + loginName;
          }
          txt_login.Text = loginName;
        }

        // Applies to every login, typed or generated: "Ann Lee" becomes "annlee".
        txt_login.Text = txt_login.Text.ToLower().Replace(" ", "");

        lbl_btnFeedback.Visible = false;

      }

    }

    /// <summary>
    /// Re-runs the format and uniqueness checks as soon as the login text changes, before the add
    /// button is pressed.
    /// </summary>
    protected void txt_loginChanged(object sender, EventArgs e)
    {

      // Added as a safeguard, since for now, we allow users to change login names
      vld_loginUnique.Validate();
      vld_loginRegEx.Validate();

    }

    /// <summary>
    /// Check that login name will be unique
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected void vld_loginUnique_Validate(object sender, ServerValidateEventArgs args)
    {

      try
      {
        FlowUserDAO userDAO = new FlowUserDAO();
        // If the lookup throws, args.IsValid is left unchanged, so the save still runs and
        // LoginNameInUseException from Save is the remaining check.
        args.IsValid = !userDAO.IsLoginUsed(args.Value);
      }
      catch (Exception error)
      {
        lbl_error.Text = "Validation check failed! " + error.Message;
      }

    }

    protected void listLdapGroup_DataBinding(object sender, EventArgs e)
    {

      LdapDAO theLdapDAO = new LdapDAO();

      DropDownList theList = (DropDownList)sender;
      List<UserDn> theUserDns = theLdapDAO.GetUserDns();

      // The blank entry with Id 0 is appended last; picking it stores LdapUserDnId 0.
      UserDn theUserDn = new UserDn();
      theUserDn.Id = 0;
      theUserDn.Name = " ";

      theUserDns.Add(theUserDn);

      theList.DataSource = theUserDns;
      theList.DataTextField = "Name";
      theList.DataValueField = "Id";
    }

    protected void listLoginType_DataBinding(object sender, EventArgs e)
    {

      DropDownList theList = (DropDownList)sender;
      // The empty value marks the default login type; btn_newUser_Click tests for empty or
      // whitespace.
      theList.Items.Add(new ListItem("Default", ""));
      theList.Items.Add(new ListItem("LDAP", "ldap"));
    }

    /// <summary>
    /// Attempts to create a new user with the parameters provided by the user
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <remarks>
    /// 
    /// Users will either create a default Flow Suite login or an LDAP login.  LDAP logins
    /// do not require that a password be set in the database, but they DO require an 
    /// LDAP group.  When the user provides an LDAP login we should force them to select an LDAP
    /// group and obscure the password input.
    /// 
    /// When the login type is Default, we do not require an LDAP group to be set.
    /// In this circumstance we ALWAYS require the password.
    /// 
    /// </remarks>
    protected void btn_newUser_Click(object sender, EventArgs e)
    {

      // If there was not a login specified, then the control is set to ""
      bool isDefaultLoginType = string.IsNullOrWhiteSpace(listLoginType.SelectedValue);
      
      // Flag this as an ldap account (don't use tolower conversion).
      bool isLdapAccount = (!isDefaultLoginType && (listLoginType.SelectedValue == "ldap"));
      
      // This is used for the javascript toggle
      string responseScript = string.Format("loginType_Changed('{0}')", listLoginType.SelectedValue);

      // Set on every submit, before Page.Validate, so the password validators check a default
      // login only, whatever an earlier postback left them at.
      vld_passwordReq.Enabled = isDefaultLoginType;
      vld_pwdConfirmReq.Enabled = isDefaultLoginType;
      vld_pwdMatch.Enabled = isDefaultLoginType;

      Page.Validate();

      if (Page.IsValid)
      {

        try
        {
          // Non-default logins are saved with an empty password.
          string password = (isDefaultLoginType) ? txt_password.Text.Trim() : "";
          // Only non-LDAP logins are lowercased here.
          string login = (isLdapAccount) ? txt_login.Text.Trim() : txt_login.Text.ToLower().Trim();

          FlowUser theUser = new FlowUser(0, login, txt_firstname.Text, txt_lastname.Text,
            drp_securityLevel.SelectedValue, password, txt_email.Text, "");

          // The "-1" hub placeholder is stopped by vld_hubRequired before this point.
          theUser.HubId = Convert.ToInt32(drp_hub.SelectedValue);
          theUser.LoginType = listLoginType.SelectedValue;
          if (isLdapAccount && listLdapGroup.SelectedItem != null)
          {
            theUser.LdapUserDnId = Convert.ToUInt32(listLdapGroup.SelectedItem.Value);
          }


          FlowUserDAO theDAO = new FlowUserDAO();
          // Save returns the stored user, or null or Id 0 on failure; a duplicate login surfaces
          // as LoginNameInUseException.
          theUser = theDAO.Save(theUser);

          if (theUser != null && theUser.Id != 0)
          {
            fld_userNotAdded.Visible = false;
            fld_userAdded.Visible = true;
            // Cleared so the login-type toggle is not queued; ClearForm adds its own script.
            responseScript = "";
            lblUserAdded.Text = string.Format("The new user account for {0} {1}  was successfully added.",
              Server.HtmlEncode(theUser.FirstName),
              Server.HtmlEncode(theUser.LastName));

            ClearForm();
          }
          else
          {
            lbl_error.Text = "An error occurred during the save operation. See the Error log for details.";
            fld_userNotAdded.Visible = true;
            fld_userAdded.Visible = false;
          }

          theUser = null;
        }
        catch (LoginNameInUseException err)
        {
          lbl_error.Text = err.Message;
          fld_userNotAdded.Visible = true;
          fld_userAdded.Visible = false;
          txt_login.Focus();
        }

      } // Page.isValid
      else
      {
        fld_userNotAdded.Visible = false;
        fld_userAdded.Visible = false;
      }

      if (!string.IsNullOrWhiteSpace(responseScript))
      {
        RadAjaxManager.GetCurrent(Page).ResponseScripts.Add(responseScript);
      }
    }

    /// <summary>
    /// Clears the screen after a successful add
    /// </summary>
    protected void ClearForm()
    {
      txt_email.Text = "";
      txt_firstname.Text = "";
      txt_lastname.Text = "";
      txt_login.Text = "";
      txt_password.Text = "";
      txt_pwdConfirm.Text = "";
      drp_securityLevel.SelectedIndex = 0;

      listLoginType.ClearSelection();
      listLoginType.Text = "";
      // Back to Default so the next user starts with a password login.
      listLoginType.SelectedValue = "";

      vld_passwordReq.Enabled = true;
      vld_pwdConfirmReq.Enabled = true;
      vld_pwdMatch.Enabled = true;

      // Restores client-side login auto-generation and closes the help window for the next entry.
      RadAjaxManager1.ResponseScripts.Add("SetAutoGenLoginOn(true, true); oWndHelp.hide();");
    }

    protected void EnableAutoGenerateLogin()
    {
      // affix client side javascript for processing of login automatic generation from name

      if (!ClientScript.IsStartupScriptRegistered("AutoGenLogin"))
      {
        // The key check keeps these scripts from being registered twice in one request.
        ClientScript.RegisterStartupScript(typeof(Page), "AutoGenLogin", "SetAutoGenLoginOn(true, true); ", true);

        StringBuilder js = new StringBuilder(3);
        // Stores the text boxes' client IDs in page-level script variables used by the
        // auto-generation script.
        js.Append("function PrepAutoGenLogin(){");
        js.Append(string.Format(" firstName = document.getElementById('{0}');", txt_firstname.ClientID));
        js.Append(string.Format(" lastName = document.getElementById('{0}');", txt_lastname.ClientID));
        js.Append(string.Format(" loginBox = document.getElementById('{0}'); ", txt_login.ClientID));
        js.Append("}");
        ClientScript.RegisterClientScriptBlock(typeof(Page), "PrepAutoGen", js.ToString(), true);
      }

    }

  }

}
