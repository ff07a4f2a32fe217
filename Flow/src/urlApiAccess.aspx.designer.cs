namespace Flow {
    
    
    public partial class flow_urlApiAccess {
        
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        
        protected Telerik.Web.UI.RadWindowManager RadWindowManager1;
        
        protected Telerik.Web.UI.RadTabStrip tabNav;
        
        protected System.Web.UI.WebControls.HiddenField hdnTabClass;
        
        protected System.Web.UI.WebControls.PlaceHolder hdnCsvPlaceholder;
        
        protected System.Web.UI.WebControls.HiddenField hdnCsvStateAsRun;
        
        protected System.Web.UI.WebControls.HiddenField hdnCsvStatePrograms;
        
        protected System.Web.UI.WebControls.HiddenField hdnCsvStateClient;
        
        protected System.Web.UI.WebControls.Panel panelAsRun;
        
        protected System.Web.UI.WebControls.DropDownList listAsRunFormat;
        
        protected Telerik.Web.UI.RadComboBox listAsRunChannel;
        
        protected Telerik.Web.UI.RadComboBox listAsRunClients;
        
        protected Telerik.Web.UI.RadComboBox listAsRunPrograms;
        
        protected Telerik.Web.UI.RadComboBox listAsRunClips;
        
        protected System.Web.UI.WebControls.TextBox txtAsRunQuery;
        
        protected System.Web.UI.WebControls.Button btnGenAsRun;
        
        protected System.Web.UI.WebControls.Button btnAsRun;
        
        protected System.Web.UI.WebControls.Panel panelPrograms;
        
        protected System.Web.UI.WebControls.DropDownList listProgramsFormat;
        
        protected Telerik.Web.UI.RadComboBox listProgramsChannel;
        
        protected Telerik.Web.UI.RadComboBox listProgramsStart;
        
        protected System.Web.UI.WebControls.RadioButton radioProgramsEndCount;
        
        protected Telerik.Web.UI.RadNumericTextBox numProgramShowCount;
        
        protected System.Web.UI.WebControls.RadioButton radioProgramsEndDate;
        
        protected Telerik.Web.UI.RadNumericTextBox txtHours;
        
        protected Telerik.Web.UI.RadNumericTextBox txtMins;
        
        protected System.Web.UI.WebControls.TextBox txtProgramsQuery;
        
        protected System.Web.UI.WebControls.Button btnGenPrograms;
        
        protected System.Web.UI.WebControls.Button btnPrograms;
        
        protected System.Web.UI.WebControls.Panel panelClient;
        
        protected System.Web.UI.WebControls.DropDownList listClientFormat;
        
        protected Telerik.Web.UI.RadComboBox listClientState;
        
        protected System.Web.UI.WebControls.TextBox txtClientQuery;
        
        protected System.Web.UI.WebControls.Button btnGenClient;
        
        protected System.Web.UI.WebControls.Button btnClientTest;
        
        protected System.Web.UI.WebControls.Panel panelCsvOptions;
        
        protected System.Web.UI.WebControls.CheckBox chkShowCsvHeaders;
        
        protected System.Web.UI.WebControls.DropDownList listCsvSeparator;
        
        protected System.Web.UI.WebControls.TextBox txtCsvCustomSeparator;
        
        protected System.Web.UI.WebControls.HiddenField hdnCsvSeparatorType;
        
        protected System.Web.UI.WebControls.Panel panelDates;
        
        protected Telerik.Web.UI.RadDatePicker pick_StartDate;
        
        protected System.Web.UI.WebControls.Label lblStartDateFormat;
        
        protected Telerik.Web.UI.RadTimePicker pick_StartTime;
        
        protected System.Web.UI.WebControls.Label lblStartTimeFormat;
        
        protected Telerik.Web.UI.RadDatePicker pick_EndDate;
        
        protected System.Web.UI.WebControls.Label lblEndDateFormat;
        
        protected Telerik.Web.UI.RadTimePicker pick_EndTime;
        
        protected System.Web.UI.WebControls.Label lblEndTimeFormat;
        
        protected System.Web.UI.WebControls.CustomValidator CustomValidator_StartDate;
        
        protected System.Web.UI.WebControls.CustomValidator CustomValidator_EndDate;
        
        protected Telerik.Web.UI.RadTimeView sharedTimeView;
        
        protected System.Web.UI.WebControls.CheckBox chkTimestamps;
        
        protected System.Web.UI.WebControls.CheckBox chkFormatting;
        
        protected System.Web.UI.WebControls.CheckBox chkNewlines;
        
        protected System.Web.UI.WebControls.CheckBox chkOdbcDates;

        protected Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
    }
}
