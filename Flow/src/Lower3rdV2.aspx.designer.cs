namespace Flow
{
    public partial class Lower3rdV2
    {
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected global::System.Web.UI.WebControls.Image Image2;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Flow.Controls.Flow_ChannelSelector Flow_ChannelSelector1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_scheduleControls;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl legendEditSchedule;
        protected global::Flow.Controls.ResourceSelector resourceList;
        protected global::System.Web.UI.WebControls.Image imgHelpTagTime;
        protected global::Telerik.Web.UI.RadToolTip tipTagTime;
        protected global::System.Web.UI.WebControls.Image imgHelpTimed;
        protected global::Telerik.Web.UI.RadToolTip tipTimed;
        protected global::Telerik.Web.UI.RadDatePicker dte_startDate;
        protected global::System.Web.UI.WebControls.Label lblDateFormat;
        protected global::Telerik.Web.UI.RadTimePicker tme_startTime;
        protected global::Telerik.Web.UI.RadTimePicker tme_endTime;
        protected global::System.Web.UI.WebControls.LinkButton btnProgramEndTime;
        protected global::Telerik.Web.UI.RadTimePicker tme_tagTime;
        protected global::Telerik.Web.UI.RadButton btnTimed;
        protected global::Telerik.Web.UI.RadSchedulerRecurrenceEditor cal_recur;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl imgTimedSnipe;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl imgSnipe;
        protected global::System.Web.UI.WebControls.Label lbl_currentDate;
        protected global::Telerik.Web.UI.RadButton btn_loadFullDay;
        protected global::Telerik.Web.UI.RadAjaxPanel SchedAjaxPanel;
        protected global::Flow.Controls.Talmevia_StandardScheduleView_V2 schd_preview;
        protected global::Flow.Controls.Tags.TagEditor TagEditor1;
        protected global::Flow.Controls.ClientSelector clientList;
        protected global::System.Web.UI.WebControls.Button btn_GO;
        protected global::System.Web.UI.WebControls.Label lbl_addFeedback;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Telerik.Web.UI.RadScriptBlock ScriptBlock1;
    }
}
