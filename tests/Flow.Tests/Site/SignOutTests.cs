/*
 * Checks that flow-logout.aspx's Page_Load, run by reflection on the current context after a
 * credential check has signed in, clears the user and group from the session without setting a
 * redirect location.
 */
using System;
using System.Reflection;
using Flow.Common;
using Xunit;

namespace Flow.Tests.Site
{
    /// <summary>Sign-out with a session, through flow-logout.aspx's code (signing in over HTTP needs a valid serial).</summary>
    public class SignOutTests
    {
        [Fact]
        public void SignOutEndsTheSignedInSession()
        {
            var context = TestWeb.NewContext("http://127.0.0.1/flow-logout.aspx");
            // A successful credential check stores uID in the current context's session, which the
            // next line confirms.
            Assert.True(UserAuthenticationHelper.ValidLoginCredentials("admin", "FlowAdmin1"));
            Assert.NotNull(context.Session["uID"]);

            var page = new flow_logout();
            typeof(flow_logout).GetMethod("Page_Load", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { page, EventArgs.Empty });

            Assert.Null(context.Session["uID"]);
            Assert.Null(context.Session["uGroup"]);
            Assert.Null(context.Response.RedirectLocation);
        }
    }
}
