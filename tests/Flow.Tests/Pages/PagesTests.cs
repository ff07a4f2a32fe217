/*
 * Tests the password change control and the dashboard against the database, each with a fresh
 * group and user named from a GUID so runs don't collide. Each check follows TestWeb.NewContext,
 * so it starts from a new web context rather than an earlier step's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flow.Common;
using Flow.Controls;
using Flow.Data;
using Flow.FlowCode.Dashboard;
using Xunit;

namespace Flow.Tests.Pages
{
    public class PagesTests
    {
        /// <summary>A group holding only the given rights, and the users of that group.</summary>
        private static string NewGroup(params string[] tokens)
        {
            // The 12-character GUID slice keeps the name unique per call.
            string group = "pg" + Guid.NewGuid().ToString("N").Substring(0, 12);
            QuickDataHelper.SetDataRecord("INSERT INTO sr_users_groups (grp_groupname, grp_enabled, grp_description, display_order) VALUES (@g, 1, @g, 9);",
                new Dictionary<string, object> { { "@g", group } });
            // One enabled token row per right, tied to the group by its name.
            foreach (string t in tokens)
                QuickDataHelper.SetDataRecord("INSERT INTO sr_users_security_tokens (tok_name, tok_group, tok_enabled) VALUES (@t, @g, 1);",
                    new Dictionary<string, object> { { "@t", t }, { "@g", group } });
            return group;
        }

        private static string SignedInUser(string password)
        {
            string login = "pw" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The user's group holds only ALLUSR.
            new FlowUserDAO().CreateInternalUser("Pat", "Tester", login, password, NewGroup("ALLUSR"));
            TestWeb.NewContext();
            // ChangePassword takes no login, so the tests rely on the user this check leaves in
            // the context.
            Assert.True(UserAuthenticationHelper.ValidLoginCredentials(login, password));
            return login;
        }

        [Fact]
        public void TheControlChangesThePasswordAndTheNewOneSignsIn()
        {
            string login = SignedInUser("first-Pass1");

            // The current password is right and both new entries match, so the change goes
            // through.
            Assert.Equal("your password has been changed", new sr_userauth_passchange().ChangePassword("first-Pass1", "second-Pass2", "second-Pass2"));

            TestWeb.NewContext();
            // In a new context the old password fails and the new one signs in.
            Assert.False(UserAuthenticationHelper.ValidLoginCredentials(login, "first-Pass1"));
            Assert.True(UserAuthenticationHelper.ValidLoginCredentials(login, "second-Pass2"));
        }

        [Fact]
        public void AWrongCurrentPasswordOrAMismatchedConfirmationChangesNothing()
        {
            string login = SignedInUser("keep-Pass1");
            var control = new sr_userauth_passchange();

            Assert.Equal("the current password is incorrect", control.ChangePassword("not-it", "other-Pass2", "other-Pass2"));
            // The current password is right but the confirmation differs, which is also refused.
            Assert.Equal("the new password and its confirmation do not match", control.ChangePassword("keep-Pass1", "other-Pass2", "other-Pass3"));

            TestWeb.NewContext();
            Assert.False(UserAuthenticationHelper.ValidLoginCredentials(login, "other-Pass2"));
            // After both refusals the original password still works.
            Assert.True(UserAuthenticationHelper.ValidLoginCredentials(login, "keep-Pass1"));
        }

        [Fact]
        public void TheDashboardGivesAGroupOnlyTheItemsItsRightsAllow()
        {
            string group = NewGroup("ALLUSR", "INFADM");
            // The dashboard is given the group through session key "uGroup".
            TestWeb.NewContext().Session["uGroup"] = group;

            var dashboard = new TalmeviaDashboard();
            // Items of both columns are flattened into one list of names.
            List<string> names = dashboard.GetGroups(DashboardColumn.A).Concat(dashboard.GetGroups(DashboardColumn.B))
                .SelectMany(g => g.Items).Select(i => i.Name).ToList();

            Assert.Contains("Channels", names);
            Assert.Contains("My Change Logs", names);
            // SYSADM and REPRTS items are withheld, and without a licensed feature so are the feature items.
            Assert.DoesNotContain("Manage Users", names);
            Assert.DoesNotContain("Master Schedule", names);
            Assert.DoesNotContain("Audit Logs", names);
            Assert.DoesNotContain("Bugs", names);
        }
    }
}
