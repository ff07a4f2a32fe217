// Stand-in for the commercial Telerik.Web.UI RadScheduler, written from the project's callers only.
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadScheduler : WebControl
    {
    }
}
