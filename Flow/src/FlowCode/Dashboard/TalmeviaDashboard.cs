/*
 * Builds the Talmevia dashboard menu once, in the constructor, by registering named groups and
 * then adding items to them through the inherited Add overloads. Most items are added for every
 * user. A few depend on values read during construction: the current user's hub, their login type,
 * and the UserHubsEnabled preference. Each item pairs a page, a required SecurityToken, an icon
 * and two further strings, and some add a features list. The menu therefore reflects the user and
 * preference state at the moment the dashboard is created.
 */
using Flow.Common;
using Flow.Data;
using System;
using System.Collections.Generic;

namespace Flow.FlowCode.Dashboard
{
    /// <summary>
    /// The whole menu is built in the constructor. Each item carries a required SecurityToken, and
    /// some also carry a list of TalmeviaFeatures values.
    /// </summary>
    public class TalmeviaDashboard : Flow.Common.Dashboard
    {
        /// <summary>
        /// All logic is in this constructor, and the order of calls matters: every Add of an item
        /// names a group that an earlier Add must have registered. The catch at the end rethrows
        /// with a bare throw, which keeps the original stack trace, so any failure in a DAO call,
        /// preference read or Add reaches whoever constructs the dashboard.
        /// </summary>
        public TalmeviaDashboard()
        {
            // This object is used only once, in the UserHubsEnabled check that decides whether
            // Content Groups is added.
            FlowPreferences pref = new FlowPreferences(false);

            try
            {
                // "Administrator" here means the user's hub is the all-hubs hub. This is separate
                // from the SecurityToken.SystemAdministrator set on individual items.
                bool IsAdministrator = FlowUser.CurrentUserHubId == HubDAO.AllHubsId;

                // Items are added by group name, so each group is registered first and the names
                // must match exactly. The number sets group order and the column sets the side.
                Add(new DashboardGroupItem("Schedule", 1, DashboardColumn.A));
                // Column A ends up holding Schedule (1) and Manage (2). Column B holds Report (3),
                // My Account (4) and User Management (5), and System Tools (6) for all-hubs users.
                Add(new DashboardGroupItem("Manage", 2, DashboardColumn.A));
                Add(new DashboardGroupItem("Report", 3, DashboardColumn.B));

                // My Account and User Management are always registered, even though some of their
                // items depend on later conditions.
                Add(new DashboardGroupItem("My Account", 4, DashboardColumn.B));
                Add(new DashboardGroupItem("User Management", 5, DashboardColumn.B));

                // Items given a features list depend on those TalmeviaFeatures values. Items without
                // one, such as Master Schedule or Channels, depend on none.
                Add("Schedule", new DashboardItem("Bugs"
                    , "flow_schedule_bug.aspx"
                    , SecurityToken.ContentAdministrator
                    , "schedule_bugs.png"
                    , "Schedule"
                    , "Schedule+Resources"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.Bug }));

                // Like Bugs and Next, this Schedule item depends on exactly one feature.
                Add("Schedule", new DashboardItem("Bumpers"
                    , "flow_schedule_bumper.aspx"
                    , SecurityToken.ContentAdministrator
                    , "schedule_bumpers.png"
                    , "Schedule"
                    , "Schedule+Resources"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.Bumper }));

                Add("Schedule", new DashboardItem("Next"
                    , "flow_schedule_nextup.aspx"
                    , SecurityToken.ContentAdministrator
                    , "schedule_nexts.png"
                    , "Schedule"
                    , "Schedule+Resources"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.NextUp }));

                // Snipes lists two features: TimedSnipe and Snipe.
                Add("Schedule", new DashboardItem("Snipes"
                    , "flow_schedule_lower3rd_v2.aspx"
                    , SecurityToken.ContentAdministrator
                    , "schedule_lower3rds.png"
                    , "Schedule"
                    , "Schedule+Resources"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.TimedSnipe, SerialEnum.TalmeviaFeatures.Snipe }));

                // Programs appears twice, here and in Manage. The two entries open different pages
                // but both list the Program feature. This one passes "Schedule+Programs" where the
                // other resource items pass "Schedule+Resources".
                Add("Schedule", new DashboardItem("Programs"
                    , "flow_schedule_programs.aspx"
                    , SecurityToken.ContentAdministrator
                    , "schedule_programs.png"
                    , "Schedule"
                    , "Schedule+Programs"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.Program }));

                // Master Schedule needs the SystemAdministrator token, while the other Schedule entries
                // need ContentAdministrator.
                Add("Schedule", new DashboardItem("Master Schedule"
                    , "flow_schedule_master.aspx"
                    , SecurityToken.SystemAdministrator
                    , "schedule_master.png"
                    , "Schedule"
                    , "Master+Schedule"));


                // The first five Manage items all require ContentAdministrator, pass "Content
                // Control" and have no features list.
                Add("Manage", new DashboardItem("Channels"
                    , "flow_channelManagement.aspx"
                    , SecurityToken.ContentAdministrator
                    , "manage_channels.png"
                    , "Content Control"
                    , "Channel+Management"));

                Add("Manage", new DashboardItem("Clients"
                    , "flow_clientManagement.aspx"
                    , SecurityToken.ContentAdministrator
                    , "manage_clients.png"
                    , "Content Control"
                    , "Client+Management"));

                // Collisions passes "Scheduling" as its last string rather than a "...+Management"
                // value like its neighbours.
                Add("Manage", new DashboardItem("Collisions"
                    , "flow_collisionManagement.aspx"
                    , SecurityToken.ContentAdministrator
                    , "manage_collisions.png"
                    , "Content Control"
                    , "Scheduling"));

                Add("Manage", new DashboardItem("Dynamic Fields"
                    , "flow_tagGroupManagement.aspx"
                    , SecurityToken.ContentAdministrator
                    , "manage_tags.png"
                    , "Content Control"
                    , "Dynamic+Field+Management"));

                Add("Manage", new DashboardItem("Named Snipes"
                    , "flow_namedSnipesManage.aspx"
                    , SecurityToken.ContentAdministrator
                    , "manage_named_snipe.png"
                    , "Content Control"
                    , "Snipes"));

                // Programs and Program Ratings both list only the Program feature, the same
                // dependency as the Schedule group's Programs item.
                Add("Manage", new DashboardItem("Programs"
                                                , "flow_program_management.aspx"
                                                , SecurityToken.ContentAdministrator
                                                , "manage_programs.png"
                                                , "Content Control"
                                                , "Program+Management"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.Program }));

                // Program Ratings shares the Program dependency, so in the Manage group it goes
                // with Programs rather than with the feature-free items above.
                Add("Manage", new DashboardItem("Program Ratings"
                                                , "flow_programRatingsManagement.aspx"
                                                , SecurityToken.ContentAdministrator
                                                , "manage_ratings.png"
                                                , "Content Control"
                                                , "Program+Ratings+Management"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.Program }));


                // Several report entries open flow_reports.aspx. The query string alone selects
                // the report type and range.
                Add("Report", new DashboardItem("As Run Report"
                    , "flow_reports.aspx?rtype=ASRUN&ptrange=Y:0"
                    , SecurityToken.Reports
                    , "report_asrun.png"
                    , "Reports"
                    , "Reports"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.NextUp, SerialEnum.TalmeviaFeatures.TimedSnipe }));


                // Unlike As Run Report, which lists NextUp and TimedSnipe, Audit Logs has no
                // features list. Its ptrange value is the same as As Run Report's.
                Add("Report", new DashboardItem("Audit Logs"
                                                , "flow_reports.aspx?rtype=AUD:AUD&ptrange=Y:0"
                                                , SecurityToken.Reports
                                                , "report_audit.png"
                                                , "Reports"
                                                , "Scheduling+Report"));

                // BLADE sits in the Report group and requires the Reports token, but opens its own
                // page rather than flow_reports.aspx. It is the only item that lists the BLADE
                // feature.
                Add("Report", new DashboardItem("BLADE"
                    , "flow_urlApiAccess.aspx"
                    , SecurityToken.Reports
                    , "blade.png"
                    , "Reports"
                    , "BLADE"
                    , features: new List<object> { SerialEnum.TalmeviaFeatures.BLADE }));


                // The error report passes explicit StartDt and EndDt values instead of ptrange.
                Add("Report", new DashboardItem("Error Report"
                                                , "flow_reports.aspx?rtype=ERR:ERR&StartDt=01/01/2010&EndDt=0"
                                                , SecurityToken.Reports
                                                , "report_errors.png"
                                                , "Reports"
                                                , "Scheduling+Report"));

                // This reuses the Master Schedule icon.
                Add("Report", new DashboardItem("Resource Schedule"
                                                , "flow_resourceScheduleReport.aspx"
                                                , SecurityToken.ContentAdministrator
                                                , "schedule_master.png"
                                                , "Reports"
                                                , "Scheduling+Report"));


                // Password change is offered only for the "default" login type. Users with any
                // other login type never see it.
                if (FlowUser.CurrentLoginType == "default")
                {
                    // The login-type check decides only whether the item is added; the item still
                    // carries the ContentAdministrator token. The comparison is exact and
                    // case-sensitive, so a login type of "Default" would not get this item.
                    Add("My Account", new DashboardItem("Change My Password"
                                                , "flow_userPassChange.aspx"
                                                , SecurityToken.ContentAdministrator
                                                , "my_password.png"
                                                , "Password Change"
                                                , "My+Account"));
                }
                // This is the same report as Audit Logs with an added u=1 parameter.
                Add("My Account", new DashboardItem("My Change Logs"
                                                , "flow_reports.aspx?rtype=AUD:AUD&ptrange=Y:0&u=1"
                                                , SecurityToken.ContentAdministrator
                                                , "report_my_changes.png"
                                                , "Reports"
                                                , "My+Account"));


                // Add User and Manage Users are added for every user and are limited only by their
                // SystemAdministrator token, unlike Content Groups between them.
                Add("User Management", new DashboardItem("Add User"
                                                , "flow_userAdd.aspx"
                                                , SecurityToken.SystemAdministrator
                                                , "users_add.png"
                                                , "User Management"
                                                , "User+Management"));


                // Content Groups needs both an all-hubs user and the UserHubsEnabled preference.
                // Its token is only ContentAdministrator, so this condition is what restricts it.
                if (IsAdministrator && pref.PreferenceKeyBool(PreferenceKeys.UserHubsEnabled))
                {
                    // Worked cases: an all-hubs user with UserHubsEnabled false does not get this
                    // item, and neither does a single-hub user with the preference true. Only when
                    // both conditions hold is it added, and it then needs just
                    // ContentAdministrator.
                    Add("User Management", new DashboardItem("Content Groups"
                                                    , "flow_hubManagement.aspx"
                                                    , SecurityToken.ContentAdministrator
                                                    , "content_groups.png"
                                                    , "User Management"
                                                    , "User+Management"));
                }


                // Same token, label and last string as Add User. Only the page and icon differ.
                Add("User Management", new DashboardItem("Manage Users"
                                                , "flow_userManagement.aspx"
                                                , SecurityToken.SystemAdministrator
                                                , "users_manage.png"
                                                , "User Management"
                                                , "User+Management"));


                // The System Tools group is created inside this branch, so other users do not get
                // an empty group.
                if (IsAdministrator)
                {
                    // Order 6 places this group after User Management in column B, the last of the
                    // groups.
                    Add(new DashboardGroupItem("System Tools", 6, DashboardColumn.B));
                    // System Configuration requires both conditions: the all-hubs check that wraps
                    // it and the SystemAdministrator token on the item itself.
                    Add("System Tools", new DashboardItem("System Configuration", "flow_configuration.aspx", SecurityToken.SystemAdministrator, "system_config.png", "System Configuration", "Access+Flow+For+Talmevia"));
                }

            }
            catch (Exception e) { throw; }
        }
    }
}
