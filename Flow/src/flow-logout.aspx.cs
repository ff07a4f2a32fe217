/*
 * Logout page that first checks the caller's login and ALLUSR access, redirecting to
 * default.aspx?msg=17, then sets the title and calls LogOut.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Flow.Common;
using Flow.FlowCode;

namespace Flow
{
    public class flow_logout : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=17", "ALLUSR");
            TalmeviaHelper.SetTitle("Logged Out", this);
            UserAuthenticationHelper.LogOut();
        }
    }
}
