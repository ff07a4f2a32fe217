namespace Flow.Controls
{
    public partial class PreferenceConfigControlInterface
    {
        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected global::Telerik.Web.UI.RadToolTipManager RadToolTipManager1;
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel2;
        protected global::Telerik.Web.UI.RadTextBox txt_filter;
        protected global::Telerik.Web.UI.RadButton btn_filter;
        protected global::Telerik.Web.UI.RadListBox lst_prefs;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_configChange;
        protected global::System.Web.UI.WebControls.Label lbl_keyname;
        protected global::System.Web.UI.WebControls.Label lbl_keyusername;
        protected global::System.Web.UI.WebControls.Label lbl_description;
        protected global::Telerik.Web.UI.RadTextBox txt_keystring;
        protected global::Telerik.Web.UI.RadNumericTextBox txt_keynumericstring;
        protected global::Telerik.Web.UI.RadComboBox drp_keyboolean;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl div_timespan;
        protected global::Telerik.Web.UI.RadNumericTextBox txt_keytimespanHour;
        protected global::Telerik.Web.UI.RadNumericTextBox txt_keytimespanMinute;
        protected global::Telerik.Web.UI.RadNumericTextBox txt_keytimespanSecond;
        protected global::Telerik.Web.UI.RadButton btn_updateConfig;
        protected global::System.Web.UI.WebControls.Label lbl_feedback;
        protected global::System.Web.UI.WebControls.Label lbl_default;
        protected global::Telerik.Web.UI.RadButton btn_backToDefault;
        protected global::System.Web.UI.WebControls.Label lbl_defaultfeedback;
    }
}
