// Stand-in for the commercial Telerik.Web.UI scheduler context menu, written from the project's callers only.
// The scheduler shows the menu whose ID equals Appointment.ContextMenuID as a plain row of links.
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadSchedulerContextMenu : Control
    {
        internal void RenderItems(HtmlTextWriter w, RadScheduler owner, string appointmentId)
        {
            owner.RenderCommandLink(w, "CommandEdit:" + appointmentId, "Edit");
            owner.RenderCommandLink(w, "CommandDelete:" + appointmentId, "Delete");
        }
    }
}
