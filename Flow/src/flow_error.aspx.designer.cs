namespace Flow
{
    public partial class ErrorHandler
    {
        protected global::System.Web.UI.WebControls.Panel LogFailedPanel;

        protected global::System.Web.UI.WebControls.Panel InnerErrorPanel;

        protected global::System.Web.UI.WebControls.Label innerMessage;

        protected global::System.Web.UI.WebControls.Label innerTrace;

        protected global::System.Web.UI.WebControls.Label exMessage;

        protected global::System.Web.UI.WebControls.Panel tracePanel;

        protected global::System.Web.UI.WebControls.Label exTrace;
    }
}
