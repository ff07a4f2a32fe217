/*
 * Lets any logged-in user with ALLUSR access open the password-change page and sets its title.
 */
using System;
using Flow.FlowCode;
using Flow.Common;

namespace Flow
{

    public partial class flow_userPassChange : System.Web.UI.Page
    {

      protected void Page_Load(object sender, System.EventArgs e)
      {

        // Authenticate and check user access
        UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "ALLUSR");
        TalmeviaHelper.SetTitle("Change My Password", Page);

      }

    }

}
