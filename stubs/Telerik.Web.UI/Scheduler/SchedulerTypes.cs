// Stand-in for the commercial Telerik.Web.UI scheduler event arguments and settings, written from the project's callers only.
using System;
using System.Collections.ObjectModel;
using System.Web.UI;

namespace Telerik.Web.UI
{
    public enum SchedulerViewType { DayView, WeekView, MonthView, TimelineView, AgendaView }

    public enum OverflowBehavior { Auto, Expand }

    public class SchedulerEventArgs : EventArgs
    {
        public SchedulerEventArgs(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; private set; }
    }

    public class SchedulerCancelEventArgs : SchedulerEventArgs
    {
        public SchedulerCancelEventArgs(Appointment appointment) : base(appointment) { }
        public bool Cancel { get; set; }
    }

    public class AppointmentDeleteEventArgs : SchedulerCancelEventArgs
    {
        public AppointmentDeleteEventArgs(Appointment appointment) : base(appointment) { }
    }

    public class AppointmentUpdateEventArgs : SchedulerCancelEventArgs
    {
        public AppointmentUpdateEventArgs(Appointment original, Appointment modified) : base(original) { ModifiedAppointment = modified; }
        public Appointment ModifiedAppointment { get; private set; }
    }

    public class AppointmentCreatedEventArgs : SchedulerEventArgs
    {
        public AppointmentCreatedEventArgs(Appointment appointment) : base(appointment) { }
    }

    public class SchedulerNavigationCompleteEventArgs : EventArgs
    {
        public SchedulerNavigationCompleteEventArgs(string command) { Command = command; }
        public string Command { get; private set; }
    }

    public class TimeSlot
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string CssClass { get; set; }
    }

    public class TimeSlotCreatedEventArgs : EventArgs
    {
        public TimeSlotCreatedEventArgs(TimeSlot slot) { TimeSlot = slot; }
        public TimeSlot TimeSlot { get; private set; }
    }

    public delegate void SchedulerEventHandler(object sender, SchedulerEventArgs e);
    public delegate void SchedulerCancelEventHandler(object sender, SchedulerCancelEventArgs e);
    public delegate void AppointmentDeleteEventHandler(object sender, AppointmentDeleteEventArgs e);
    public delegate void AppointmentUpdateEventHandler(object sender, AppointmentUpdateEventArgs e);
    public delegate void AppointmentCreatedEventHandler(object sender, AppointmentCreatedEventArgs e);
    public delegate void SchedulerNavigationCompleteEventHandler(object sender, SchedulerNavigationCompleteEventArgs e);
    public delegate void TimeSlotCreatedEventHandler(object sender, TimeSlotCreatedEventArgs e);

    /// <summary>Holds the advanced edit template; its DataItem is the appointment being edited.</summary>
    public class SchedulerFormContainer : Control, INamingContainer, IDataItemContainer
    {
        public SchedulerFormContainer(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; private set; }
        public object DataItem { get { return Appointment; } }
        public int DataItemIndex { get { return 0; } }
        public int DisplayIndex { get { return 0; } }
    }

    public class SchedulerAdvancedFormSettings
    {
        public bool EnableTimeZonesEditing { get; set; }
    }

    public class SchedulerWebServiceSettings
    {
        public string Path { get; set; }
    }

    public class SchedulerOperationTimeZone
    {
        public string TimeZoneId { get; set; }
    }

    /// <summary>No zone is configured: display times are the stored (UTC) times.</summary>
    public class SchedulerTimeZonesProvider
    {
        private readonly SchedulerOperationTimeZone _zone = new SchedulerOperationTimeZone { TimeZoneId = TimeZoneInfo.Utc.Id };
        public SchedulerOperationTimeZone OperationTimeZone { get { return _zone; } }
        public ReadOnlyCollection<TimeZoneInfo> GetAllTimeZones() { return TimeZoneInfo.GetSystemTimeZones(); }
    }

    public class SchedulerLocalization
    {
        /// <summary>
        /// These texts are fixed English strings in this stub and do not change with the culture,
        /// unlike Telerik, which takes its scheduler texts from localization resources for the
        /// current culture.
        /// </summary>
        public string AdvancedSubjectRequired = "Subject is required";
        public string AdvancedAllDayEvent = "All day";
        public string AdvancedStartDateRequired = "Start date is required";
        public string AdvancedStartTimeRequired = "Start time is required";
        public string AdvancedEndDateRequired = "End date is required";
        public string AdvancedEndTimeRequired = "End time is required";
        public string AdvancedStartTimeBeforeEndTime = "Start time must be before end time";
        public string AdvancedReset = "Reset exceptions";
        public string AdvancedDone = "Done";
        public string AdvancedCalendarOK = "OK";
        public string AdvancedCalendarCancel = "Cancel";
        public string AdvancedCalendarToday = "Today";
    }
}
