using Flow.FlowCode;

namespace Flow
{
    /// <summary>
    /// The masters' context buttons: back to the dashboard, and sign out through the sign-in
    /// page's logout flag.
    /// </summary>
    public class MiniNav
    {
        public override string ToString()
        {
            string[] names = { "Home", "Sign Out" };
            string[] links = { "flow_home.aspx", "default.aspx?logout=true" };
            return TalmeviaHelper.SubNavButton(names, links, "flow_navButton");
        }
    }
}
