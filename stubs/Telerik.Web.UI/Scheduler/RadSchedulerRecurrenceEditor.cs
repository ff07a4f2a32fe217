// Stand-in for the commercial Telerik.Web.UI recurrence editor, written from the project's callers only.
using System;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadSchedulerRecurrenceEditor : CompositeControl
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public RecurrenceRule RecurrenceRule { get; set; }
    }
}
