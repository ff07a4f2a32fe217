/*
 * Backs an administrator page that lists users in a RadGrid fed by the UserDataSource object data
 * source, with inline edit, insert and delete, plus a combo box for restoring deleted users.
 * Page_Load checks access and builds the sub-navigation on every request, and the grid pulls rows
 * through NeedDataSource. The DataBinding handlers fill the hub, group, LDAP group and login-type
 * drop-downs in the edit form, while ItemDataBound wires client-side password checks for the row
 * being edited. Data-source errors from select, insert, update and delete are marked handled and
 * shown as a client alert through ShowErrorMessage instead of being rethrown.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Flow.Data;
using Flow.Common;
using Flow.FlowCode;
using Flow.Common.Ldap;
using System.Collections.Generic;

namespace Flow
{
  public partial class flow_userManagement : System.Web.UI.Page
  {
    public string SelectHub = "[select one]";
    private bool useLdap = false;

    protected void Page_Load(object sender, EventArgs e)
    {

      // Authenticate and check user access
      UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "SYSADM");
      TalmeviaHelper.SetTitle("User Management", Page);

      // Check to see if the active directory features are in use
      FlowPreferences prefs = new FlowPreferences(false);
      useLdap = prefs.PreferenceKeyBool("LDAPuse");

      // add the subnavbar
      Label lblButt = new Label();
      // FindControl returns null if the master page has no control with this ID, and the next
      // assignment would then throw.
      lblButt = (Label)this.Master.FindControl("lbl_contextButtons");
      string[] labelTxt = { "Add Users" };
      string[] pages = { "flow_userAdd.aspx" };
      lblButt.Text = TalmeviaHelper.SubNavButton(labelTxt, pages, "flow_navButton");

      // Makes the grid sort the rows it receives itself instead of handing sort expressions to the
      // ObjectDataSource.
      this.RadGridUsers.MasterTableView.OverrideDataSourceControlSorting = true;


    }

    protected void RadGridUsers_NeedDataSource(object source,
      Telerik.Web.UI.GridNeedDataSourceEventArgs e)
    {
      // The grid raises this whenever it needs rows, such as on first load, paging, sorting or
      // Rebind, and reads them through the data source control.
      RadGridUsers.DataSource = UserDataSource;
    }

    /// <summary>
    /// Disables Edit and Delete button for administrator account
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void RadGridUsers_ItemCreated(object sender, GridItemEventArgs e)
    {
      // Header and footer items are not GridDataItem, and a row already in edit mode is left
      // alone.
      if (e.Item is GridDataItem && !e.Item.IsInEditMode)
      {
        GridDataItem item = e.Item as GridDataItem;
        // DataItem is only set while the row is being data-bound, so on a postback rebuilt from
        // view state it is null and the button check is skipped.
        FlowUser user = (FlowUser)item.DataItem;
        if (user != null)
        {
          // A matching row has both its delete and edit buttons hidden, so the admin account can't
          // be removed or edited from the grid.
          if (FlowUserDAO.AdminLoginName == user.LoginName)
          {
            if (item["DeleteColumn"] != null)
            {
              item["DeleteColumn"].Controls[0].Visible = false;
            }

            if (item["EditColumn"] != null)
            {
              item["EditColumn"].Controls[0].Visible = false;
            }
          }
        }
      }
    }

    protected void RadGrid1_ItemDataBound(object sender, GridItemEventArgs e)
    {
      // Only the item currently in edit mode carries the password boxes and help button that need
      // wiring.
      if (e.Item is GridEditableItem && e.Item.IsInEditMode)
      {
        string responseScript = "";
        GridEditableItem item = (GridEditableItem)e.Item;

        TextBox theText = (TextBox)item.FindControl("txt_login");
        theText.Focus();

        // security help dialog offset
        Button helpButton = (Button)item.FindControl("btn_helpSecurity");
        RadWindowBase secHelp = this.SecurityHelpWindow;
        // Each row's controls get their own ClientID, so the help window is anchored to the button
        // in this edit form.
        secHelp.OffsetElementID = helpButton.ClientID;

        // setup printing of alert message when passwords don't match
        theText = (TextBox)item.FindControl("txt_password");
        theText.Attributes.Add("onkeyup", "CheckPwds()");
        // Builds one script that points the client globals pwd, pwd2 and vldMatch at this form's
        // controls, so CheckPwds on keyup works on the right elements; their IDs are only known
        // now.
        responseScript = string.Format("pwd = document.getElementById('{0}'); ", theText.ClientID);

        theText = (TextBox)item.FindControl("txt_pwdConfirm");
        theText.Attributes.Add("onkeyup", "CheckPwds()");
        responseScript += string.Format("pwd2 = document.getElementById('{0}'); ", theText.ClientID);

        CompareValidator theVal = (CompareValidator)item.FindControl("vld_pwdMatch");
        responseScript += string.Format("vldMatch = document.getElementById('{0}'); ", theVal.ClientID);

        // Response scripts run after the AJAX update has been applied, so the elements exist when
        // the assignments run.
        this.RadAjaxManager1.ResponseScripts.Add(responseScript);
      }
    }

    protected void listHubs_DataBinding(object sender, EventArgs e)
    {
      HubDAO theHubDAO = new HubDAO();

      // When selecting a hub to affix to a user, if the current user is part of the "all hubs" hub
      //  then allow selection.
      bool allowHubMoves = FlowUser.CurrentUserHubId == HubDAO.AllHubsId;

      // Only the source and fields are set here; the binding already in progress fills the list
      // from them.
      DropDownList theList = (DropDownList)sender;
      System.Data.DataTable theData = theHubDAO.GetHubDropDownList(allowHubMoves);
      theList.DataSource = theData;
      theList.DataTextField = "hubName";
      theList.DataValueField = "hubId";
    }

    protected void listGroups_DataBinding(object sender, EventArgs e)
    {

      FlowUserDAO theDAO = new FlowUserDAO();

      DropDownList theList = (DropDownList)sender;
      System.Data.DataTable theData = theDAO.GetUserGroupList(false);
      theList.DataSource = theData;
      theList.DataTextField = "grp_description";
      theList.DataValueField = "grp_groupname";

    }

    protected void listLdapGroup_DataBinding(object sender, EventArgs e)
    {

      LdapDAO dao = new LdapDAO();

      DropDownList theList = (DropDownList)sender;
      List<UserDn> dns = dao.GetUserDns();

      UserDn blank = new UserDn();
      blank.Id = 0;
      blank.Name = " ";

      // Adds a blank choice with ID 0 at the end, which stands for no LDAP group.
      dns.Add(blank);

      theList.DataSource = dns;
      theList.DataTextField = "Name";
      theList.DataValueField = "Id";

    }

    protected void listLoginType_DataBinding(object sender, EventArgs e)
    {
      
      DropDownList theList = (DropDownList)sender;
      // The Default type has an empty value, so an empty selection means a default login.
      theList.Items.Add(new ListItem("Default", ""));
      theList.Items.Add(new ListItem("LDAP", "ldap"));
    
    }

    protected void listLoginType_DataBound(object sender, EventArgs e)
    {
      DropDownList theList = (DropDownList)sender;
      // After binding, queues a client call with the edited user's login type so the page's script
      // can adjust the form for that type.
      RadAjaxManager.GetCurrent(Page).ResponseScripts.Add("loginType_Changed('" + theList.SelectedValue + "')");
    }

    protected void RadGridUsers_ItemUpdated(object source, GridUpdatedEventArgs e)
    {
      // check to see if there is an exception - since exeception control is set to LogToAlert, will display with specific text
      if (e.Exception != null)
      {
        e.ExceptionHandled = true;
        // The inner exception's message is preferred when there is one, since it carries the error
        // raised by the data-access method.
        ShowErrorMessage((e.Exception.InnerException != null) ? e.Exception.InnerException.Message : e.Exception.Message);
      }
    }

    protected void RadGridUsers_ItemInserted(object source, GridInsertedEventArgs e)
    {
      // check to see if there is an exception - since exeception control is set to LogToAlert, will display with specific text
      if (e.Exception != null)
      {
        e.ExceptionHandled = true;
        ShowErrorMessage((e.Exception.InnerException != null) ? e.Exception.InnerException.Message : e.Exception.Message);
      }
    }

    protected void RadGridUsers_ItemDeleted(object source, GridDeletedEventArgs e)
    {
      if (e.Exception != null)
      {
        e.ExceptionHandled = true;
        ShowErrorMessage((e.Exception.InnerException != null) ? e.Exception.InnerException.Message : e.Exception.Message);
      }
      else
      {
        // if successful, rebind the undelete listbox
        this.listDeletedUsers.DataBind();
      }
    }

    protected void Users_OnSelected(object source, ObjectDataSourceStatusEventArgs e)
    {
      if (e.Exception != null)
      {
        e.ExceptionHandled = true;
        // Covers failures while loading the grid's rows.
        ShowErrorMessage((e.Exception.InnerException != null) ? e.Exception.InnerException.Message : e.Exception.Message);
      }
    }

    /// <summary>
    /// Sends javascript for displaying an alert telling the user what went wrong
    /// </summary>
    /// <param name="message"></param>
    private void ShowErrorMessage(string message)
    {
      // The cleaned text is placed inside a double-quoted script string and shown in a Telerik
      // alert window.
      message = TalmeviaHelper.CleanErrorTextForUserAlert(message);      
      this.RadAjaxManager1.ResponseScripts.Add(string.Format("window.radalert(\"{0}\")", message));
    }

    /// <summary>
    /// Tells the database to undelete the selected user
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void btnUndelete_Click(object sender, EventArgs e)
    {
      // With nothing listed or nothing selected the click does nothing and shows no message.
      if (listDeletedUsers.Items.Count == 0)
      {
        return;
      }

      if (listDeletedUsers.SelectedItem == null)
      {
        return;
      }

      // This conversion runs outside the try block, so a non-numeric value throws here rather than
      // reaching the alert.
      int userID = Convert.ToInt32(listDeletedUsers.SelectedItem.Value);

      FlowUserDAO theDAO = new FlowUserDAO();

      try
      {
        // Only the ID, deleted flag and name are filled in for UnDeleteUser.
        FlowUser theUser = new FlowUser();
        theUser.Id = userID;
        theUser.Deleted = false;
        theUser.Name = listDeletedUsers.Text;
        theDAO.UnDeleteUser(theUser);
        // Clears the typed text and rebinds the list so the restored user drops out, then Rebind
        // makes the grid fetch rows again through NeedDataSource.
        listDeletedUsers.Text = "";
        listDeletedUsers.DataBind();
        RadGridUsers.Rebind();
      }
      catch (Exception err)
      {
        ShowErrorMessage("Error restoring the user: " + err.Message);
      }

    }

  }

}
