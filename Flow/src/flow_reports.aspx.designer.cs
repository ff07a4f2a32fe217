namespace Flow
{
    public partial class flow_reports
    {
        protected global::Telerik.Web.UI.RadScriptBlock RadCodeValidations;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected global::System.Web.UI.WebControls.Image Image1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_reporttype;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lgn_reporttype;
        protected global::System.Web.UI.WebControls.Label col_lbl_reportType;
        protected global::System.Web.UI.WebControls.DropDownList drp_reportType;
        protected global::System.Web.UI.WebControls.Label lbl_reportType;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredField_Type;
        protected global::System.Web.UI.WebControls.Label col_lbl_StartDate;
        protected global::Telerik.Web.UI.RadDateTimePicker pick_StartDate;
        protected global::System.Web.UI.WebControls.Label lblStartDateFormat;
        protected global::System.Web.UI.WebControls.Label lbl_StartDate;
        protected global::System.Web.UI.WebControls.CustomValidator CustomValidator_StartDateParam;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredField_StartDate;
        protected global::System.Web.UI.WebControls.CustomValidator CustomValidator_StartDate;
        protected global::System.Web.UI.WebControls.Label col_lbl_EndDate;
        protected global::Telerik.Web.UI.RadDateTimePicker pick_EndDate;
        protected global::System.Web.UI.WebControls.Label lblEndDateFormat;
        protected global::System.Web.UI.WebControls.Label lbl_EndDate;
        protected global::System.Web.UI.WebControls.CustomValidator CustomValidator_EndDateParam;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredField_EndDate;
        protected global::System.Web.UI.WebControls.CustomValidator CustomValidator_EndDate;
        protected global::System.Web.UI.WebControls.Label col_lbl_go1;
        protected global::System.Web.UI.WebControls.Button btn_go1;
        protected global::Telerik.Web.UI.RadTimeView sharedTimeView;
        protected global::System.Web.UI.WebControls.PlaceHolder sharedCalendarPlaceHolder;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_viewReport;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl lgn_viewReport;
        protected global::Telerik.Web.UI.RadGrid RadGridReport;
    }
}
