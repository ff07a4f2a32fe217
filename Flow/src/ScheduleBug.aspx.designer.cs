namespace Flow
{
    public partial class ScheduleBug
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Flow.Controls.Flow_ChannelSelector Flow_ChannelSelector1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_scheduleControls;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl legendEditSchedule;
        protected global::Flow.Controls.ResourceSelector resourceList;
        protected global::Telerik.Web.UI.RadDatePicker dte_startDate;
        protected global::System.Web.UI.WebControls.Label lblDateFormat;
        protected global::Telerik.Web.UI.RadTimePicker tme_startTime;
        protected global::Telerik.Web.UI.RadTimePicker tme_endTime;
        protected global::Telerik.Web.UI.RadTimePicker tme_tagTime;
        protected global::Telerik.Web.UI.RadDateTimePicker tme_countTime;
        protected global::Telerik.Web.UI.RadSchedulerRecurrenceEditor cal_recur;
        protected global::System.Web.UI.WebControls.Label lbl_currentDate;
        protected global::Flow.Controls.Talmevia_StandardScheduleView_V2 schd_preview;
        protected global::Flow.Controls.Tags.TagEditor TagEditor1;
        protected global::System.Web.UI.WebControls.Label lbl_addFeedback;
    }
}
