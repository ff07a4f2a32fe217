namespace Flow
{
    public partial class ScheduleMaster
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Flow.Controls.Flow_ChannelSelector Flow_ChannelSelector1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fld_scheduleCalendar;
        protected global::Flow.Controls.Talmevia_StandardScheduleView_V2 schd_preview;
    }
}
