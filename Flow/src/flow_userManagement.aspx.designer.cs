namespace Flow
{

  public partial class flow_userManagement
  {
    protected global::System.Web.UI.WebControls.ObjectDataSource UserDataSource;
    protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
    protected global::Telerik.Web.UI.RadGrid RadGridUsers;
    protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
    protected global::Telerik.Web.UI.RadWindow SecurityHelpWindow;
    protected global::Telerik.Web.UI.RadAjaxLoadingPanel LoadingPanel_Default;
    protected global::System.Web.UI.WebControls.Image ImageLoading;
    protected global::System.Web.UI.WebControls.Panel panelUndel;
    protected global::Telerik.Web.UI.RadComboBox listDeletedUsers;
    protected global::System.Web.UI.WebControls.Button btnUndelete;
    protected global::System.Web.UI.WebControls.ObjectDataSource delUserSource;
    protected global::System.Web.UI.WebControls.ObjectDataSource HubDataSource;
    protected global::System.Web.UI.WebControls.ObjectDataSource GroupDataSource;
    protected global::Telerik.Web.UI.RadCodeBlock codeBlockEnd;
  }

}
