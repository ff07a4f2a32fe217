/*
 * Reads one channel's schedule from MySQL and turns each row into a Telerik Appointment for the
 * scheduler, with colours, recurrence data and its resource type attached. The resource types come
 * from ResourceList, which loads master_schedule_resource_types once per instance and caches them
 * in _resourceDict. AllDataAppointment looks up each row's type in that cache. FindById is a
 * separate search over a list of ScheduleItem that the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using MySql.Data.MySqlClient;
using Telerik.Web.UI;
using System.Drawing;
using Flow.Common;

namespace Flow.FlowCode
{
    public class ScheduleList
    {
        /// <summary>
        /// Stays null until ResourceList is first read, then holds the types keyed by their id for
        /// the life of this instance.
        /// </summary>
        private IDictionary<int, Resource> _resourceDict;
        private string scheduleLoadSQL()
        {
            return @"SELECT master_schedule.id, resourceTitle, resourceID, resourceTypeID, startTime, endTime, recurrenceRule, recurrenceParentID, resourceBackColor, resourceForeColor, resourceBorderColor, resourceCSS FROM master_schedule INNER JOIN master_schedule_resource_types ON resourceTypeID=master_schedule_resource_types.ID WHERE resourceChannel=@channelId ORDER BY master_schedule.id;";
        }

        /// <summary>
        /// The channel comes from the "currentChannel" session value, so the caller must check that
        /// it is set first, as GetAppointments does.
        /// </summary>
        public List<Appointment> AllDataAppointment(RadScheduler owner)
        {
            List<Appointment> rlist = new List<Appointment>();
            using (MySqlConnection cnn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                cnn.Open();
                Dictionary<string, object> value = new Dictionary<string, object>(1);
                value.Add("channelId",Convert.ToInt32(HttpContext.Current.Session["currentChannel"]));
                using(MySqlDataReader dr = QuickDataHelper.GetMySqlDataReader(cnn, scheduleLoadSQL(),value))
                {
                    while(dr.Read())
                    {
                        Appointment app = new Appointment();
                        app.Owner = owner;
                        app.ID = dr["ID"];
                        app.Subject = dr["resourceTitle"].ToString();
                        // Stored times are not converted. They are only marked as UTC, so the
                        // scheduler treats the database value as UTC.
                        app.Start = System.DateTime.SpecifyKind(Convert.ToDateTime(dr["startTime"]),DateTimeKind.Utc);

                        bool testEnd = !(dr["endTime"] == DBNull.Value);
                        // A row with no end time gets a 30-minute slot. For example, a 09:00 start
                        // ends at 09:30.
                        app.End = testEnd ? System.DateTime.SpecifyKind(Convert.ToDateTime(dr["endTime"]),DateTimeKind.Utc) : app.Start.AddMinutes(30);

                        app.ToolTip = "";
                        // Colours are applied only when a back colour is set, and the fore and
                        // border colours are then assumed to be present too.
                        if (dr["resourceBackColor"].ToString() != string.Empty)
                        {
                            app.BackColor = System.Drawing.ColorTranslator.FromHtml(dr["resourceBackColor"].ToString());
                            app.ForeColor = System.Drawing.ColorTranslator.FromHtml(dr["resourceForeColor"].ToString());
                            app.BorderColor = System.Drawing.ColorTranslator.FromHtml(dr["resourceBorderColor"].ToString());
                        }
                        app.RecurrenceRule = dr["recurrenceRule"].ToString();
                        if (dr["recurrenceParentId"].ToString() != string.Empty)
                        {
                            app.RecurrenceParentID = dr["RecurrenceParentId"];
                        }
                        else
                        {
                            app.RecurrenceParentID = null;
                        }
                        // A parent id marks an exception to a recurring series, and a non-empty
                        // rule without a parent marks a series master. A row with neither keeps
                        // the Appointment's default state.
                        if(app.RecurrenceParentID != null) {
                            app.RecurrenceState = RecurrenceState.Exception;
                        } else if( app.RecurrenceRule != string.Empty)
                        {
                            app.RecurrenceState = RecurrenceState.Master;
                        }

                        ResourceCollection rc = new ResourceCollection();
                        rc.Add(loadScheduleResource(dr["resourceTypeID"].ToString()));
                        app.Resources = rc;

                        rlist.Add(app);
                    }
                }
                cnn.Close();
            }
            return rlist;
        }

        /// <summary>
        /// Scans the cached types for one whose key text matches. When none matches, it returns an
        /// empty new Resource rather than null.
        /// </summary>
        private Resource loadScheduleResource(string resourceID)
        {
            Resource rs = new Resource();
            // The type ids are the TalmeviaType values, so the entries are searched by key.
            foreach (Resource r in ResourceList.Values)
            {
                if (r.Key.ToString() == resourceID)
                {
                    rs = r;
                }
            }
            return rs;
        }

        /// <summary>
        /// The first read runs the query, and later reads on the same instance return the cached
        /// dictionary. Each key is both the dictionary key and the Resource.Key, and a duplicate id
        /// in the table would make Add throw.
        /// </summary>
        public IDictionary<int, Resource> ResourceList
        {
            get
            {
                if (_resourceDict == null)
                {
                    _resourceDict = new Dictionary<int, Resource>();
                    using (MySqlConnection cnn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
                    {
                        cnn.Open();
                        using(MySqlDataReader dr = QuickDataHelper.GetMySqlDataReader(cnn, "SELECT id, resourceType, resourceCSS FROM master_schedule_resource_types ORDER BY id;", null))
                        {
                            while (dr.Read())
                            {
                                Resource rs = new Resource();
                                rs.Key = dr.GetInt32(0);
                                rs.Text = dr.GetString(1);
                                rs.Type = "Flow";
                                rs.CssClass = dr.GetString(2);
                                _resourceDict.Add(dr.GetInt32(0), rs);
                            }
                        }
                        cnn.Close();
                    }
                }

                return _resourceDict;
            }
        }

        /// <summary>
        /// Returns the first item whose ID equals the parsed string, or null when none does. A
        /// non-numeric ID throws from Convert.ToInt32.
        /// </summary>
        public ScheduleItem FindById(string ID, List<ScheduleItem> scheduleList)
        {
            foreach (var t in scheduleList)
            {
                if (t.ID == Convert.ToInt32(ID))
                    return t;
            }

            return null;
        }
    }
}
