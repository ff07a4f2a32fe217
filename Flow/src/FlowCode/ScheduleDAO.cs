/*
 * Backs a Telerik RadScheduler with schedule rows kept in MySQL. The three provider overrides give
 * the control its appointments and its single "Flow" resource type, and ScheduleList builds both.
 * Insert, Update and Delete each open their own connection and write master_schedule directly.
 * Insert and Update then save dynamic tags when any exist, and all three add an audit entry and
 * pass the item on to ResourceDAO. Update and Delete also clear the channel's collision flag once
 * no unallowed collision rows remain for that channel. GetCollisionList and ShowInsertErrorMessage
 * support the page around the scheduler by listing upcoming collisions and turning insert failures
 * into a browser alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Telerik.Web.UI;
using MySql.Data.MySqlClient;
using System.Data;
using Flow.Common;

namespace Flow.FlowCode
{
    public class ScheduleDAO : DbSchedulerProviderBase
    {
        /// <summary>
        /// Returns an empty list when no channel is held in session, so the scheduler renders blank
        /// instead of querying. Otherwise ScheduleList reads the channel from the same session key.
        /// </summary>
        public override IEnumerable<Appointment> GetAppointments(RadScheduler owner)
        {
            List<Appointment> result = new List<Appointment>();
            if (HttpContext.Current.Session["currentChannel"] != null)
            {
                ScheduleList sl = new ScheduleList();
                result = sl.AllDataAppointment(owner);
            }

            return result;
        }

        public override IEnumerable<Resource> GetResourcesByType(RadScheduler owner, string resourceType)
        {
            // A fresh ScheduleList loads the resource types from the database on its first
            // ResourceList access, so each call here queries again.
            ScheduleList sl = new ScheduleList();

            switch (resourceType)
            {
                // "Flow" is the only type this provider declares in GetResourceTypes, and any
                // other name throws.
                case "Flow":
                    return sl.ResourceList.Values;
            }
            throw new InvalidOperationException("Unknown resource type: " + resourceType);
        }

        public override IEnumerable<ResourceType> GetResourceTypes(RadScheduler owner)
        {
            // The second argument marks the type as allowing several resources per appointment.
            ResourceType flowType = new ResourceType("Flow", true);

            return new ResourceType[] { flowType };
        }

        /// <summary>
        /// Returns upcoming collisions for one channel, up to 999 rows, with unallowed ones first
        /// and each group ordered by start time. Passing includeAllowed as 1 or 0 makes the filter
        /// allowed &lt;= 1 or allowed &lt;= 0. With false, only rows with allowed 0 or below pass;
        /// with true, rows with allowed 1 are added. On a MySqlException the error is reported and
        /// the table is returned with whatever rows it holds.
        /// </summary>
        public DataTable GetCollisionList(int channelId, bool includeAllowed)
        {
            DataTable dt = new DataTable("collisions");
            try
            {
                using (MySqlConnection mscon = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
                {
                    using (MySqlCommand cmd = new MySqlCommand(@"SELECT msrt.`name` resourceTypeName, msrt.resourceBackColor backColor,
        mc.id `id`,  mc.startTime,  ms.`resourceTitle` name1, ms2.`resourceTitle` name2
FROM master_collision mc, master_schedule ms, master_schedule ms2,
	master_schedule_resource_types msrt
WHERE mc.msid1 = ms.id AND mc.msid2 = ms2.id
AND ms.resourceTypeID = msrt.id
AND mc.channelId = @channelId and mc.allowed <= @includeAllowed and mc.startTime >= CURDATE()
order by mc.allowed, mc.startTime;", mscon))
                    {
                        cmd.Parameters.AddWithValue("@channelId", channelId);
                        cmd.Parameters.AddWithValue("@includeAllowed", includeAllowed ? 1 : 0);

                        mscon.Open();
                        using (MySqlDataAdapter mda = new MySqlDataAdapter(cmd))
                        {
                            // Fills starting at record 0 and takes at most 999 records.
                            mda.Fill(0, 999, dt);
                        }
                        mscon.Close();
                    }
                }
            }
            catch (MySqlException es)
            {
                ErrorHelper.ReportError(es, "Retrieving the collisions for the channel failed.");
            }

            return dt;
        }


        /// <summary>
        /// Returns true only when it has queued an alert. A collision exception shows its own
        /// message, and an exception tagged with an "ACTION" entry gets a message naming the step
        /// that failed after the row was added. Any other exception leaves the message empty and
        /// returns false so the caller can handle it.
        /// </summary>
        public bool ShowInsertErrorMessage(Exception ex, RadAjaxManager manager)
        {
            string message = string.Empty;
            if (ex is ScheduledResourceCollisionException) 
            {    
                message = ex.Message;
            }
            else if (ex.Data.Contains("ACTION"))
            {
                switch (ex.Data["ACTION"].ToString())
                {
                    case "Collision Detection":
                        message = "Schedule added; however the collision detection failed.";
                        break;
                    case "Collision Insertion":
                        message = "Schedule added; however the collision processing failed.";
                        break;
                    default:
                        message = "An unexpected error occured in processing for " + ex.Data["ACTION"];
                        break;
                }
            }

            if (message == string.Empty) return false;
            // The message is placed inside a double-quoted JavaScript string, so it is cleaned
            // before being written into the response script.
            message = TalmeviaHelper.CleanErrorTextForUserAlert(message);
            manager.ResponseScripts.Add(string.Format(@"window.radalert(""{0}"")", message));
            return true;
        }

        /// <summary>
        /// The item is passed by ref, and its ID is overwritten with the new row's id so the later
        /// tag, audit and ResourceDAO steps can refer to the stored row. A blank rating is also
        /// reset to null on the caller's item.
        /// </summary>
        public void Insert(ref ScheduleItem ScheduleItemIn)
        {

            bool isLowerThird = ScheduleItemIn.ResourceType == TalmeviaType.Lower3rds || ScheduleItemIn.ResourceType == TalmeviaType.Lower3rdTails;
            // Lower thirds and their tails store Expiry in the endTime column. All other types
            // store EndTime.
            DateTime? endTime = isLowerThird ? ScheduleItemIn.Expiry : ScheduleItemIn.EndTime;
            
            if (string.IsNullOrWhiteSpace(ScheduleItemIn.Rating))
            {
                ScheduleItemIn.Rating = null;
            }

            using (MySqlConnection cnn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                using (MySqlCommand cmd = cnn.CreateCommand())
                {
                    cmd.Parameters.AddWithValue("@resourceTitle", ScheduleItemIn.Title);
                    cmd.Parameters.AddWithValue("@resourceID", ScheduleItemIn.ResourceID);
                    cmd.Parameters.AddWithValue("@resourceTypeID", ScheduleItemIn.ResourceTypeID);
                    cmd.Parameters.AddWithValue("@resourceChannel", ScheduleItemIn.Channel);
                    cmd.Parameters.AddWithValue("@startTime", ScheduleItemIn.StartTime);
                    cmd.Parameters.AddWithValue("@endTime", endTime);
                    cmd.Parameters.AddWithValue("@userModified", ScheduleItemIn.UserModified);
                    cmd.Parameters.AddWithValue("@isLive", ScheduleItemIn.IsLive);
                    cmd.Parameters.AddWithValue("@tagTime", ScheduleItemIn.TagTime);
                    cmd.Parameters.AddWithValue("@countdownTo", ScheduleItemIn.CountdownTo);
                    cmd.Parameters.AddWithValue("@rating", ScheduleItemIn.Rating);
                    cmd.Parameters.AddWithValue("@clientId", ScheduleItemIn.SponsorId);
                    // The column list grows with the recurrence state: plain items have no rule,
                    // masters add the rule, and exceptions add both the rule and the parent id
                    // they override. Each branch adds only the parameters its SQL names.
                    switch (ScheduleItemIn.RecurrenceState)
                    {
                        case RecurrenceState.NotRecurring:
                            cmd.CommandText = @"INSERT INTO master_schedule (resourceTitle, resourceID, resourceTypeID, resourceChannel, startTime, endTime, userModified, isLive, tagTime, countdownTo, rating, clientID) VALUES (@resourceTitle, @resourceID, @resourceTypeID, @resourceChannel, @startTime, @endTime, @userModified, @isLive, @tagTime, @countdownTo, @rating, @clientId); SELECT LAST_INSERT_ID()";
                            break;
                        case RecurrenceState.Master:
                            cmd.CommandText = @"INSERT INTO master_schedule (resourceTitle, resourceID, resourceTypeID, resourceChannel, startTime, endTime, recurrenceRule, userModified, isLive, tagTime, countdownTo, rating, clientID) VALUES (@resourceTitle, @resourceID, @resourceTypeID, @resourceChannel, @startTime, @endTime, @recurrenceRule, @userModified, @isLive, @tagTime, @countdownTo, @rating, @clientId); SELECT LAST_INSERT_ID()";
                            cmd.Parameters.AddWithValue("@recurrenceRule", ScheduleItemIn.RecurrenceRule);
                            break;
                        case RecurrenceState.Exception:
                            cmd.CommandText = @"INSERT INTO master_schedule (resourceTitle, resourceID, resourceTypeID, resourceChannel, startTime, endTime, recurrenceRule, recurrenceParentID, userModified, isLive, tagTime, countdownTo, rating, clientID) VALUES (@resourceTitle, @resourceID, @resourceTypeID, @resourceChannel, @startTime, @endTime, @recurrenceRule, @recurrenceParentID, @userModified, @isLive, @tagTime, @countdownTo, @rating, @clientId); SELECT LAST_INSERT_ID()";
                            cmd.Parameters.AddWithValue("@recurrenceRule", ScheduleItemIn.RecurrenceRule);
                            cmd.Parameters.AddWithValue("@recurrenceParentID", ScheduleItemIn.RecurrenceParentID);
                            break;
                        default:
                            break;
                    }
                    cnn.Open();
                    // The trailing SELECT LAST_INSERT_ID() runs on the same connection, so
                    // ExecuteScalar returns the id generated by this INSERT.
                    ScheduleItemIn.ID = (Convert.ToInt32(cmd.ExecuteScalar()));
                    cnn.Close();
                }

                // Tags are written only after the ID is known, because they are keyed by the new
                // master_schedule id.
                if (ScheduleItemIn.DynamicTagCount > 0)
                {
                    Tag.ScheduleTagDAO std = new Tag.ScheduleTagDAO(ScheduleItemIn.ResourceType);
                    std.AddMasterScheduleTags(ScheduleItemIn.ID, ScheduleItemIn.DynamicTags);
                }
            }

            // Placeholder {4} is the channel name and comes first in the text. {3} is the
            // recurrence suffix, for example " as a recurring schedule". Only the title is
            // HTML-encoded.
            string strAudit = string.Format("has scheduled the <span style=\"font-weight:bold;\">{4} {0}: {1}</span> for {2}{3}", ScheduleItemIn.ResourceTypeSingular, HttpUtility.HtmlEncode(ScheduleItemIn.Title), ScheduleItemIn.StartTime, RecurrenceAuditAdd(ScheduleItemIn.RecurrenceState), TalmeviaHelper.ReturnChannelName(ScheduleItemIn.Channel.ToString()));
            AuditHelper.AddEntry(AuditHelper.AuditClass.Scheduling, AuditHelper.AuditType.INS, strAudit);
            ResourceDAO.Insert(ScheduleItemIn);
        }

        /// <summary>
        /// Only timing, live flag, sponsor, rating, tag time, countdown, recurrence rule and
        /// modifier are written. Title, resource and channel stay as stored, and OldScheduleItemIn
        /// is not read.
        /// </summary>
        public void Update(ScheduleItem NewScheduleItemIn, ScheduleItem OldScheduleItemIn)
        {
            bool isLowerThird = NewScheduleItemIn.ResourceType == TalmeviaType.Lower3rds || NewScheduleItemIn.ResourceType == TalmeviaType.Lower3rdTails;
            // Lower thirds always use Expiry. Other types use EndTime, as in Insert.
            DateTime? endTime = isLowerThird ? NewScheduleItemIn.Expiry : NewScheduleItemIn.EndTime;
            if (string.IsNullOrWhiteSpace(NewScheduleItemIn.Rating))
            {
                NewScheduleItemIn.Rating = null;
            }

            using (MySqlConnection cnn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                cnn.Open();
                using (MySqlTransaction trx = cnn.BeginTransaction())
                    using (MySqlCommand cmd = cnn.CreateCommand())
                    {
                        cmd.Transaction = trx;
                        // The rule is normalised on the item before it is bound as @recurrenceRule
                        // further down.
                        if (NewScheduleItemIn.RecurrenceRule != null) NewScheduleItemIn.fixRecurrenceRule();

                        cmd.Parameters.AddWithValue("@scheduleID", NewScheduleItemIn.ID);

                        // A channel of 0 means the caller did not supply one. The stored channel
                        // is read inside the transaction so the collision check and audit text use
                        // the real channel.
                        if (NewScheduleItemIn.Channel == 0)
                        {
                            cmd.CommandText = "SELECT resourceChannel FROM master_schedule where id=@scheduleID;";
                            NewScheduleItemIn.Channel = Convert.ToInt32(cmd.ExecuteScalar());
                        }

                        // Removes every collision pair this item appears in, on either side. The
                        // count that follows therefore already excludes them, and the item's
                        // collisions will only return if they are detected again.
                        cmd.CommandText = "DELETE FROM master_collision WHERE (msid1 = @scheduleID or msid2 = @scheduleID);";
                        cmd.ExecuteNonQuery();
                        // The parameter list is cleared before each new statement so each
                        // statement binds only the names it uses.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@channelId", NewScheduleItemIn.Channel);
                        cmd.CommandText = "SELECT COUNT(*) FROM master_collision mc WHERE mc.channelId=@channelId AND mc.allowed=0;";
                        //If no collisions are associated with the channel, set the channel collision status to false.
                        if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                        {
                            ChannelDAO cd = new ChannelDAO();
                            cd.UpdateChannelCollision(NewScheduleItemIn.Channel, false);
                            cd = null;
                        }

                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@scheduleID", NewScheduleItemIn.ID);
                        cmd.Parameters.AddWithValue("@startTime", NewScheduleItemIn.StartTime);
                        cmd.Parameters.AddWithValue("@endTime", endTime);
                        cmd.Parameters.AddWithValue("@isLive", NewScheduleItemIn.IsLive);
                        cmd.Parameters.AddWithValue("@rating", NewScheduleItemIn.Rating);
                        cmd.Parameters.AddWithValue("@tagTime", NewScheduleItemIn.TagTime);
                        cmd.Parameters.AddWithValue("@countdownTo", NewScheduleItemIn.CountdownTo);
                        cmd.Parameters.AddWithValue("@clientId", NewScheduleItemIn.SponsorId);
                        cmd.Parameters.AddWithValue("@recurrenceRule", NewScheduleItemIn.RecurrenceRule);
                        // The modifier is read from the session's "uID" rather than from the item,
                        // so this needs a live session with that key set.
                        cmd.Parameters.AddWithValue("@userModified", (HttpContext.Current.Session["uID"]).ToString());
                        cmd.CommandText = "UPDATE master_schedule SET startTime = @startTime, endTime = @endTime, isLive = @isLive, clientID = @clientId, rating = @rating, tagTime = @tagTime, CountdownTo = @countdownTo, recurrenceRule=@recurrenceRule, userModified=@userModified WHERE id = @scheduleID";
                        cmd.ExecuteNonQuery();
                        // The collision delete and the row update commit together. The channel
                        // flag change goes through ChannelDAO rather than this command.
                        trx.Commit();
                    }
                cnn.Close();
                // Tags are updated after the connection is closed, still inside the using block,
                // and only when the item carries dynamic tags.
                if (NewScheduleItemIn.DynamicTagCount > 0)
                {
                    Tag.ScheduleTagDAO std = new Tag.ScheduleTagDAO(NewScheduleItemIn.ResourceType);
                    std.UpdateMasterScheduleTags(NewScheduleItemIn.ID, NewScheduleItemIn.DynamicTags);
                }
            }

            string strAudit = string.Format("has updated the schedule for <span style=\"font-weight:bold;\">{4} {0}: {1}</span> for {2}{3}", NewScheduleItemIn.ResourceTypeSingular, HttpUtility.HtmlEncode(NewScheduleItemIn.Title), NewScheduleItemIn.StartTime, RecurrenceAuditAdd(NewScheduleItemIn.RecurrenceState), TalmeviaHelper.ReturnChannelName(NewScheduleItemIn.Channel.ToString()));
            AuditHelper.AddEntry(AuditHelper.AuditClass.Scheduling, AuditHelper.AuditType.UPD, strAudit);
            // The audit entry and ResourceDAO update run after the commit, so a failure there
            // leaves the schedule change in place.
            ResourceDAO.Update(NewScheduleItemIn);
        }

        /// <summary>
        /// Deletes the row by ID inside a transaction. When the item has a positive channel, it
        /// then clears that channel's collision flag if no unallowed collisions remain.
        /// </summary>
        public void Delete(ScheduleItem ScheduleItemIn)
        {
            using (MySqlConnection cnn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                using (MySqlCommand cmd = cnn.CreateCommand())
                {
                    cnn.Open();
                    using (MySqlTransaction trx = cnn.BeginTransaction())
                    {
                        cmd.Transaction = trx;
                        cmd.Parameters.AddWithValue("@scheduleID", ScheduleItemIn.ID);
                        cmd.CommandText = "DELETE FROM master_schedule WHERE ID = @scheduleID; ";
                        cmd.ExecuteNonQuery();

                        // A channel of 0 or below cannot be checked, so it is reported through
                        // ErrorHelper. The delete is still committed after that.
                        if (ScheduleItemIn.Channel > 0)
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("channelId", ScheduleItemIn.Channel);
                            cmd.CommandText = "SELECT COUNT(*) FROM master_collision mc WHERE mc.channelId=@channelId AND mc.allowed=0;";
                            //If no collisions are associated with the channel, set the channel collision status to false.
                            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                            {
                                ChannelDAO cd = new ChannelDAO();
                                cd.UpdateChannelCollision(ScheduleItemIn.Channel, false);
                            }
                        }
                        else { ErrorHelper.ReportError(new Exception("Schedule item channel was invalid."), "Deleting in ScheduleDAO. Schedule Item: " + ScheduleItemIn.ToString()); }
                        trx.Commit();
                    }
                }
                cnn.Close();
            }

            string strAudit = string.Format("has deleted the schedule for <span style=\"font-weight:bold;\">{4} {0}: {1}</span> {2}{3}", ScheduleItemIn.ResourceTypeSingular, HttpUtility.HtmlEncode(ScheduleItemIn.Title), ScheduleItemIn.StartTime, RecurrenceAuditAdd(ScheduleItemIn.RecurrenceState), TalmeviaHelper.ReturnChannelName(ScheduleItemIn.Channel.ToString()));
            AuditHelper.AddEntry(AuditHelper.AuditClass.Scheduling, AuditHelper.AuditType.DEL, strAudit);
            ResourceDAO.Delete(ScheduleItemIn);
        }

        /// <summary>
        /// Builds the suffix added to audit text. NotRecurring and any unlisted state give an empty
        /// string.
        /// </summary>
        private string RecurrenceAuditAdd(RecurrenceState rsIn)
        {
            string result = "";
            switch (rsIn)
            {
                case RecurrenceState.Master:
                    result += " as a recurring schedule";
                    break;
                case RecurrenceState.Exception:
                    result += " as an exception";
                    break;
                case RecurrenceState.Occurrence:
                    result += " as an occurrence";
                    break;
            }
            return result;
        }
    }
}
