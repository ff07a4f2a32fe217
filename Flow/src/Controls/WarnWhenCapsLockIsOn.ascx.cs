using System;

namespace Flow.Controls
{
    /// <summary>
    /// A warning that shows while caps lock is on as the user types a password.
    /// </summary>
    public class WarnWhenCapsLockIsOn : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Page.ClientScript.RegisterClientScriptInclude(typeof(WarnWhenCapsLockIsOn), "WarnCapsLock",
                ResolveUrl("~/Scripts/WarnCapsLock.js?v=" + CacheVersions.js_WarnCapsLock));
        }
    }
}
