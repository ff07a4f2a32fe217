// Stand-in for the commercial Telerik.Web.UI scheduler context menu, written from the project's callers only.
// The scheduler shows the menu whose ID equals Appointment.ContextMenuID as a plain row of links under the appointment:
// items valued CommandEdit and CommandDelete edit and delete it; other items show as text (no server command is known for them).
using System.Web;
using System.Web.UI;

namespace Telerik.Web.UI
{
    [ParseChildren(true), PersistChildren(false)]
    public class RadSchedulerContextMenu : Control
    {
        private readonly RadMenuItemCollection _items = new RadMenuItemCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadMenuItemCollection Items { get { return _items; } }

        internal void RenderItems(HtmlTextWriter w, RadScheduler owner, string appointmentId)
        {
            foreach (RadMenuItem item in _items)
            {
                if (!item.Visible || item.IsSeparator) continue;
                if (item.Enabled && (item.Value == "CommandEdit" || item.Value == "CommandDelete"))
                    owner.RenderCommandLink(w, item.Value + ":" + appointmentId, item.Text);
                else
                    w.Write("<span class=\"rsMenuItem\">" + HttpUtility.HtmlEncode(item.Text) + "</span> ");
            }
        }
    }
}
