namespace Flow
{

    public partial class flow_userPassChange
    {
      protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
      protected global::Flow.Controls.sr_userauth_passchange sr_userauth_passchange1;
    }

}
