namespace Flow
{
    public partial class flow_schedule_programs
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Flow.Controls.Flow_ChannelSelector Flow_ChannelSelector1;
        protected global::System.Web.UI.WebControls.Panel panel_scheduleControls;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl legendEditSchedule;
        protected global::Telerik.Web.UI.RadComboBox list_programs;
        protected global::Telerik.Web.UI.RadComboBox list_ratings;
        protected global::Telerik.Web.UI.RadNumericTextBox txt_duration;
        protected global::Telerik.Web.UI.RadDatePicker dte_startDate;
        protected global::System.Web.UI.WebControls.Label lblDateFormat;
        protected global::Telerik.Web.UI.RadTimePicker tme_startTime;
        protected global::Telerik.Web.UI.RadSchedulerRecurrenceEditor cal_recur;
        protected global::System.Web.UI.WebControls.CheckBox chk_isLive;
        protected global::System.Web.UI.WebControls.Label lbl_scheduleSuccess;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_scheduleCalendar;
        protected global::System.Web.UI.WebControls.Label legendSchedule;
        protected global::Flow.Controls.Talmevia_StandardScheduleView_V2 schd_preview;
    }
}
