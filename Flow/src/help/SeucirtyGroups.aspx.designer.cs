namespace Flow.help
{
	public partial class SeucirtyGroups
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm smc_form;

		protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

		protected global::Telerik.Web.UI.RadGrid RadGrid1;
	}
}
