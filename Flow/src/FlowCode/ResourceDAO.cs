/*
 * Writes and removes scheduled resources (bugs, bumpers, lower thirds, nexts and programs) in
 * per-type MySQL schedule tables, all keyed by the master schedule id (msid). Insert dispatches on
 * ResourceType to a per-type method that opens its own connection and transaction. That method
 * writes one row for a single or exception item, or one row per occurrence from
 * MakeRecurrenceListFromRule for a recurrence master. Every type but programs also copies the
 * master schedule's tags into its own tag table under each new row id. After writing, Insert runs
 * collision checks through CollisionManager and may throw ScheduledResourceCollisionException;
 * Update is Delete followed by Insert.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Flow.Common;



namespace Flow.FlowCode
{
    public static class ResourceDAO
    {
        #region Read

        /// <summary>
        /// Maps a resource type to its base table name; both lower third types share "lower3rd",
        /// and any unlisted type throws ArgumentException with the type's name as the parameter
        /// name.
        /// </summary>
        public static string GetTableName(TalmeviaType resourceType)
        {
            switch (resourceType)
            {
                case TalmeviaType.Bugs:
                    return "bug";

                case TalmeviaType.Bumpers:
                    return "bumper";

                case TalmeviaType.Lower3rds:
                case TalmeviaType.Lower3rdTails:
                    return "lower3rd";

                case TalmeviaType.Nexts:
                    return "next";

                case TalmeviaType.Programs:
                    return "program";

                case TalmeviaType.SharedSnipe:
                    return "snipe";

                default:
                    throw new ArgumentException("There is no table associated with the TalmeviaType given.", resourceType.ToString());
            }
        }
        #endregion

        #region Write and Delete

        /// <summary>
        /// Rows are written and committed by the per-type method before any collision check, so a
        /// ScheduledResourceCollisionException thrown below reports on data that is already saved
        /// rather than on a failed insert.
        /// </summary>
        public static void Insert(ScheduleItem ScheduleItemIn)
        {
            //some variables to deal with the exceptions being given
            var errorMessageResult = String.Empty;
            // Added only to the message for types that forbid collisions, after the formatted
            // overlap sentence.
            var appendedMessageResult = " Please review and make corrections to the schedule as appropriate.";
            // Never changes within the method, so the collision block below always runs once the
            // insert returns.
            var genErrorMessage = true;
            // Chooses the collision path: allowed types only detect and warn, other types record
            // collisions and report a count.
            var isCollisionAllowed = CollisionManager.IsCollisionAllowed(ScheduleItemIn.ResourceType);
            bool throwException = false;
            // Stays 0 on the allowed path, so the warning exception carries 0 while its text says
            // "at least one".
            int numberOfCollisions = 0;

            // Each case writes the rows and picks a message template whose {0} is later filled
            // with a count or with "at least one".
            switch (ScheduleItemIn.ResourceType)
            {
                case TalmeviaType.Bugs:
                    insertBugSchedule(ScheduleItemIn);
                    errorMessageResult =
                        "This new bug schedule overlaps with {0} existing bug schedule items.";
                    break;

                // Lower3rds and Lower3rdTails share one insert method, which tells them apart
                // through the endOfSegment column; only the message wording differs here.
                case TalmeviaType.Lower3rds:
                    insertLower3rdSchedule(ScheduleItemIn);
                    errorMessageResult =
                        "This new timed snipe schedule overlaps with {0} existing lower 3rd schedule items.";
                    break;

                case TalmeviaType.Lower3rdTails:
                    insertLower3rdSchedule(ScheduleItemIn);
                    errorMessageResult =
                        "This new snipe schedule overlaps with {0} existing lower 3rd schedule items.";
                    break;

                case TalmeviaType.Nexts:
                    insertNextSchedule(ScheduleItemIn);
                    errorMessageResult =
                        "This new next schedule overlaps with {0} existing next schedule items.";
                    break;

                case TalmeviaType.Programs:
                    insertProgramSchedule(ScheduleItemIn);
                    errorMessageResult =
                        "This new program schedule overlaps with {0} existing program schedule items.";
                    break;

                case TalmeviaType.Bumpers:
                    insertBumperSchedule(ScheduleItemIn);
                    errorMessageResult =
                        "This new bumper schedule overlaps with {0} existing bumper schedule items.";
                    break;

                // Types without a case here, including SharedSnipe which GetTableName does map,
                // are reported, tagged with RecordedException.RecordedKey in Data, and thrown
                // before anything is written.
                default:
                    var ex = new ArgumentException("the ScheduleItem class had a ResourceType enum that was not supported by the ResourceDAO on Insert");
                  ErrorHelper.ReportError(ex, "problem in <span style=\"font-weight:bold\">ScheduleItem.ResourceType</span>");
                    ex.Data.Add(RecordedException.RecordedKey, "True");
                    throw ex;
            }

            //throw errors that were detected while registering collisions in the query
            if (genErrorMessage)
            {
                //if collision detection is allowed then an error message is always thrown no matter what, and we need to do allow collisions reporting as well
                if (isCollisionAllowed)
                {
                    // Detect-only path: this wrapper neither saves collision records nor flags the
                    // channel, and it yields only true or false, hence "at least one" in the
                    // message.
                    throwException = AllowedCollisionDetecter(ScheduleItemIn);

                    //Format the message with the necessary values so that we can add it to our exception
                    if (throwException)
                    {
                        // For a bug this reads "WARNING: This new bug schedule overlaps with at
                        // least one existing bug schedule items. ", the empty third part leaving a
                        // trailing space.
                        throw
                            new ScheduledResourceCollisionException(
                                String.Format("{0} {1} {2}", "WARNING:", String.Format(errorMessageResult, "at least one"), String.Empty), isCollisionAllowed, numberOfCollisions);
                    }

                    //If we didn't find any collisions to allowed collision resources the error passes silently
                }
                //if the resource is not allowed to collide an error message will be thrown but we only do it if there are actually collisions
                else
                {
                    // Records the collisions, may flag the item's channel, and returns the overlap
                    // count that feeds both the message and the exception.
                    numberOfCollisions = InsertCollisions(ScheduleItemIn);
                    throwException = numberOfCollisions > 0;

                    //Format the message with the necessary values so that we can add it to our exception either message we determined
                    if (throwException)
                    {
                        // With 2 overlaps on a program this gives "ATTENTION NEEDED: This new
                        // program schedule overlaps with 2 existing program schedule items. Please
                        // review and make corrections to the schedule as appropriate."
                        throw
                            new ScheduledResourceCollisionException(
                                String.Format("{0} {1} {2}", "ATTENTION NEEDED:", String.Format(errorMessageResult, numberOfCollisions), appendedMessageResult), isCollisionAllowed, numberOfCollisions);
                    }
                }
            }
            
        }

        /// <summary>
        /// Replaces every row for the item's msid by deleting and then reinserting. The two calls
        /// use separate connections with no shared transaction, so if Insert throws before
        /// committing, the old rows are already gone. A collision exception from Insert passes
        /// straight out of Update.
        /// </summary>
        public static void Update(ScheduleItem ScheduleItemIn)
        {
            Delete(ScheduleItemIn);
            Insert(ScheduleItemIn);
        }

        /// <summary>
        /// Deletes by msid, so all of a recurrence master's expanded rows go in one statement; both
        /// lower third types clear lower3rd_schedule, and unsupported types are reported and thrown
        /// as in Insert.
        /// </summary>
        public static void Delete(ScheduleItem ScheduleItemIn)
        {
            switch (ScheduleItemIn.ResourceType)
            {
                case TalmeviaType.Bugs:
                    deleteBugSchedule(ScheduleItemIn);
                    break;
                case TalmeviaType.Lower3rds:
                case TalmeviaType.Lower3rdTails:
                    deleteLower3rdSchedule(ScheduleItemIn);
                    break;
                case TalmeviaType.Nexts:
                    deleteNextSchedule(ScheduleItemIn);
                    break;
                case TalmeviaType.Programs:
                    deleteProgramSchedule(ScheduleItemIn);
                    break;
                case TalmeviaType.Bumpers:
                    deleteBumperSchedule(ScheduleItemIn);
                    break;

                default:
                    var ex = new ArgumentException("the ScheduleItem class had a ResourceType enum that was not supported by the ResourceDAO on Delete");
                    ErrorHelper.ReportError(ex, "problem in <span style=\"font-weight:bold\">ScheduleItem.ResourceType</span>");
                    ex.Data.Add(RecordedException.RecordedKey, "True");
                    throw ex;
            }
        }

        private static void deleteBugSchedule(ScheduleItem ScheduleItemIn)
        {
            QuickDataHelper.SetDataRecord(String.Format("DELETE FROM bug_schedule WHERE msid={0};", ScheduleItemIn.ID), true);
        }

        /// <summary>
        /// Writes bug_schedule rows with bugID and countdownTo, and copies the master schedule's
        /// tags for each row, all inside one transaction.
        /// </summary>
        private static void insertBugSchedule(ScheduleItem ScheduleItemIn)
        {
            //Set the database table
            var insertCommandString = TalmeviaTableInsertCommandString("bug_schedule", ", bugID, countdownTo", ", @bugID, @countdownTo");
            // Built once and reused for every row; it reads @msid and @scheduleId from whatever
            // parameters are on the command when it runs.
            var tagInsertCommandString = TalmeviaTagTableInsertCommandString("bug");
            int ScheduleId = 0;

            //build and open the database connection
            using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;

                    //build and start a transaction
                    using (MySqlTransaction mtx = conn.BeginTransaction())
                    {
                        comm.Transaction = mtx;

                        //update the database table
                        switch (ScheduleItemIn.RecurrenceState)
                        {
                            // An exception to a recurrence is stored just like a standalone item,
                            // using the item's own start and end.
                            case Telerik.Web.UI.RecurrenceState.NotRecurring:
                            case Telerik.Web.UI.RecurrenceState.Exception:
                                comm.CommandText = insertCommandString;

                                //These are the Radscheduler values that require special attention
                                TalmeviaTableCommandPopulater(comm, ScheduleItemIn);
                                comm.Parameters.AddWithValue("@bugID", ScheduleItemIn.ResourceID);
                                comm.Parameters.AddWithValue("@countdownTo", ScheduleItemIn.CountdownTo);
                                comm.ExecuteNonQuery();

                                //captures the schedule Id of the table
                                ScheduleId = Convert.ToInt32(comm.LastInsertedId);

                                //Adds the tags to the tag table
                                comm.CommandText = tagInsertCommandString;
                                // The row insert's parameters are still on the command, so @msid
                                // stays bound for the tag copy's WHERE clause; only the new row id
                                // is added.
                                comm.Parameters.AddWithValue("scheduleId", ScheduleId);
                                comm.ExecuteNonQuery();

                                //commit changes
                                mtx.Commit();
                                break;

                            // A recurrence master becomes one row per occurrence in the window
                            // chosen by MakeRecurrenceListFromRule, all sharing the same msid.
                            case Telerik.Web.UI.RecurrenceState.RecurrenceMaster:
                                var occurrences = MakeRecurrenceListFromRule(ScheduleItemIn);

                                foreach (var occurrence in occurrences)
                                {
                                    comm.CommandText = insertCommandString;
                                    // Cleared on every pass because the previous pass left its row
                                    // parameters and scheduleId on the command; adding them again
                                    // would repeat parameter names.
                                    comm.Parameters.Clear();

                                    //These are the Radscheduler values that require special attention
                                    TalmeviaTableCommandPopulater(comm, ScheduleItemIn, occurrence.StartDate, occurrence.EndDate);
                                    comm.Parameters.AddWithValue("@bugID", ScheduleItemIn.ResourceID);
                                    comm.Parameters.AddWithValue("@countdownTo", ScheduleItemIn.CountdownTo);
                                    comm.ExecuteNonQuery();

                                    //captures the schedule Id of the table
                                    ScheduleId = Convert.ToInt32(comm.LastInsertedId);

                                    //Adds the tags to the tag table
                                    comm.CommandText = tagInsertCommandString;
                                    // Added again after the clear, next to the freshly bound
                                    // @msid, so each tag copy points at the row just inserted.
                                    comm.Parameters.AddWithValue("scheduleId", ScheduleId);
                                    comm.ExecuteNonQuery();
                                }

                                // One commit after the loop: if any statement throws, the
                                // transaction is disposed uncommitted and none of the occurrences
                                // are saved; an empty occurrence list commits nothing.
                                mtx.Commit();
                                break;
                        }
                    }
                }

                //Closes the database connection
                conn.Close();
            }
        }

        private static void deleteLower3rdSchedule(ScheduleItem ScheduleItemIn)
        {
            QuickDataHelper.SetDataRecord(String.Format("DELETE FROM lower3rd_schedule WHERE msid={0};", ScheduleItemIn.ID), true);
        }

        /// <summary>
        /// Same pattern as the bug insert, but the row's end comes from Expiry rather than EndTime,
        /// endOfSegment marks the tail type, and the commit runs once after the switch.
        /// </summary>
        private static void insertLower3rdSchedule(ScheduleItem ScheduleItemIn)
        {
            int ScheduleId = 0;

            //Set the database tables
            var insertCommandString = TalmeviaTableInsertCommandString("lower3rd_schedule", ", lower3rdID, endOfSegment", ", @lower3rdID, @endOfSegment");
            var tagInsertCommandString = TalmeviaTagTableInsertCommandString("lower3rd");

            //build and open the database connection
            using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;

                    //build and start a transaction
                    using (MySqlTransaction mtx = conn.BeginTransaction())
                    {

                        comm.Transaction = mtx;

                        switch (ScheduleItemIn.RecurrenceState)
                        {
                            case Telerik.Web.UI.RecurrenceState.NotRecurring:
                            case Telerik.Web.UI.RecurrenceState.Exception:
                                // Start is the item's StartTime, but the end written is its
                                // Expiry, which may be null.
                                comm.CommandText = insertCommandString;

                                //These are the Radscheduler values that require special attention
                                TalmeviaTableCommandPopulater(comm, ScheduleItemIn, ScheduleItemIn.StartTime, ScheduleItemIn.Expiry);
                                comm.Parameters.AddWithValue("@lower3rdID", ScheduleItemIn.ResourceID);
                                // True only for Lower3rdTails; this column is the only stored
                                // difference between the two types that share lower3rd_schedule.
                                var endOfSegment = ScheduleItemIn.ResourceType == TalmeviaType.Lower3rdTails;
                                comm.Parameters.AddWithValue("@endOfSegment", endOfSegment);
                                comm.ExecuteNonQuery();

                                //captures the schedule Id of the table
                                ScheduleId = Convert.ToInt32(comm.LastInsertedId);

                                //Adds the tags to the tag table
                                comm.CommandText = tagInsertCommandString;
                                comm.Parameters.AddWithValue("scheduleId", ScheduleId);
                                comm.ExecuteNonQuery();



                                break;
                            case Telerik.Web.UI.RecurrenceState.RecurrenceMaster:
                                var occurrences = MakeRecurrenceListFromRule(ScheduleItemIn);

                                TimeSpan? durSnipe = null;
                                // The expiry is kept as an offset from the item's start and
                                // applied again to every occurrence; e.g. start 20:00 with expiry
                                // 20:05 gives 5 minutes, so an occurrence at 21:00 ends at 21:05.
                                if (ScheduleItemIn.Expiry != null) durSnipe = ScheduleItemIn.Expiry - ScheduleItemIn.StartTime;
                                // Without an expiry every occurrence gets a null end; the rule's
                                // event duration is not used for lower thirds.
                                bool makeSnipeEnd = ScheduleItemIn.Expiry != null;

                                foreach (var occurrence in occurrences)
                                {
                                    DateTime? endSnipeOcc = null;
                                    if (makeSnipeEnd) endSnipeOcc = occurrence.StartDate.Add(durSnipe.Value);


                                    comm.CommandText = insertCommandString;
                                    comm.Parameters.Clear();

                                    //These are the Radscheduler values that require special attention
                                    TalmeviaTableCommandPopulater(comm, ScheduleItemIn, occurrence.StartDate, endSnipeOcc);
                                    comm.Parameters.AddWithValue("@lower3rdID", ScheduleItemIn.ResourceID);
                                    var endOfSegmentr = ScheduleItemIn.ResourceType == TalmeviaType.Lower3rdTails;
                                    comm.Parameters.AddWithValue("@endOfSegment", endOfSegmentr);
                                    comm.ExecuteNonQuery();

                                    //captures the schedule Id of the table
                                    ScheduleId = Convert.ToInt32(comm.LastInsertedId);

                                    //Adds the tags to the tag table
                                    comm.CommandText = tagInsertCommandString;
                                    comm.Parameters.AddWithValue("scheduleId", ScheduleId);
                                    comm.ExecuteNonQuery();
                                }
                                break;
                        }
                        // Reached by both branches; a RecurrenceState not listed in the switch
                        // writes nothing and commits an empty transaction.
                        mtx.Commit();
                    }
                }
                conn.Close();
            }
        }

        private static void deleteNextSchedule(ScheduleItem ScheduleItemIn)
        {
            QuickDataHelper.SetDataRecord(String.Format("DELETE FROM next_schedule WHERE msid={0};", ScheduleItemIn.ID), true);
        }

        /// <summary>
        /// Same as the bug insert without countdownTo: nextID is the only extra column.
        /// </summary>
        private static void insertNextSchedule(ScheduleItem ScheduleItemIn)
        {
            //Set the database table
            var insertCommandString = TalmeviaTableInsertCommandString("next_schedule", ", nextID", ", @nextID");
            var tagInsertCommandString = TalmeviaTagTableInsertCommandString("next");
            int ScheduleId = 0;

            //build and open the database connection
            using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;

                    //build and start a transaction
                    using (MySqlTransaction mtx = conn.BeginTransaction())
                    {
                        comm.Transaction = mtx;

                        //update the database table
                        switch (ScheduleItemIn.RecurrenceState)
                        {
                            case Telerik.Web.UI.RecurrenceState.NotRecurring:
                            case Telerik.Web.UI.RecurrenceState.Exception:
                                comm.CommandText = insertCommandString;

                                //These are the Radscheduler values that require special attention
                                TalmeviaTableCommandPopulater(comm, ScheduleItemIn);
                                comm.Parameters.AddWithValue("@nextID", ScheduleItemIn.ResourceID);
                                comm.ExecuteNonQuery();

                                //captures the schedule Id of the table
                                ScheduleId = Convert.ToInt32(comm.LastInsertedId);

                                //Adds the tags to the tag table
                                comm.CommandText = tagInsertCommandString;
                                comm.Parameters.AddWithValue("scheduleId", ScheduleId);
                                comm.ExecuteNonQuery();

                                //commit changes
                                mtx.Commit();
                                break;

                            case Telerik.Web.UI.RecurrenceState.RecurrenceMaster:
                                var occurrences = MakeRecurrenceListFromRule(ScheduleItemIn);

                                foreach (var occurrence in occurrences)
                                {
                                    comm.CommandText = insertCommandString;
                                    comm.Parameters.Clear();

                                    //These are the Radscheduler values that require special attention
                                    TalmeviaTableCommandPopulater(comm, ScheduleItemIn, occurrence.StartDate, occurrence.EndDate);
                                    comm.Parameters.AddWithValue("@nextID", ScheduleItemIn.ResourceID);
                                    comm.ExecuteNonQuery();

                                    //captures the schedule Id of the table
                                    ScheduleId = Convert.ToInt32(comm.LastInsertedId);

                                    //Adds the tags to the tag table
                                    comm.CommandText = tagInsertCommandString;
                                    comm.Parameters.AddWithValue("scheduleId", ScheduleId);
                                    comm.ExecuteNonQuery();
                                }

                                mtx.Commit();
                                break;
                        }
                    }
                }

                //Closes the database connection
                conn.Close();
            }
        }

        private static void deleteProgramSchedule(ScheduleItem ScheduleItemIn)
        {
            QuickDataHelper.SetDataRecord(String.Format("DELETE FROM program_schedule WHERE msid={0};", ScheduleItemIn.ID), true);
        }

        /// <summary>
        /// Programs differ from the other types: the row carries channelID, isLive and rating
        /// instead of tagTime and clientID, and no tags are copied, so only one statement runs per
        /// row.
        /// </summary>
        private static void insertProgramSchedule(ScheduleItem ScheduleItemIn)
        {
            //build and open the database connection
            using (var conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                using (var comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;



                    //build and start a transaction
                    using (var mtx = conn.BeginTransaction())
                    {
                        comm.Transaction = mtx;

                        switch (ScheduleItemIn.RecurrenceState)
                        {
                            case Telerik.Web.UI.RecurrenceState.NotRecurring:
                            case Telerik.Web.UI.RecurrenceState.Exception:

                                #region Not Recurring

                            comm.CommandText =
                                "INSERT INTO program_schedule (start, end, programID, channelID, msid, isLive, rating) VALUES (@start, @end, @programID, @channelID, @msid, @isLive, @rating);";

                                // Single or exception items use their own StartTime and EndTime.
                                comm.Parameters.AddWithValue("@start", ScheduleItemIn.StartTime);
                                comm.Parameters.AddWithValue("@end", ScheduleItemIn.EndTime);
                                comm.Parameters.AddWithValue("@programID", ScheduleItemIn.ResourceID);
                                comm.Parameters.AddWithValue("@channelID", ScheduleItemIn.Channel);
                                comm.Parameters.AddWithValue("@msid", ScheduleItemIn.ID);
                                comm.Parameters.AddWithValue("@isLIve", ScheduleItemIn.IsLive);
                                comm.Parameters.AddWithValue("@rating", ScheduleItemIn.Rating);
                                comm.ExecuteNonQuery();

                                //commit changes
                                mtx.Commit();

                                #endregion  Not Recurring

                                break;

                            case Telerik.Web.UI.RecurrenceState.RecurrenceMaster:

                                #region Recurring

                            // Set once before the loop because no tag insert runs between rows to
                            // change it.
                            comm.CommandText =
                                "INSERT INTO program_schedule (start, end, programID, channelID, msid, isLive, rating) VALUES (@start, @end, @programID, @channelID, @msid, @isLive, @rating);"; 
                                
                                var occurrences = MakeRecurrenceListFromRule(ScheduleItemIn);

                                foreach (var occurrence in occurrences)
                                {
                                    // Cleared on each pass so the seven parameters can be bound
                                    // again with this occurrence's start and end.
                                    comm.Parameters.Clear();
                                    comm.Parameters.AddWithValue("@start", occurrence.StartDate);
                                    comm.Parameters.AddWithValue("@end", occurrence.EndDate);
                                    comm.Parameters.AddWithValue("@programID", ScheduleItemIn.ResourceID);
                                    comm.Parameters.AddWithValue("@channelID", ScheduleItemIn.Channel);
                                    comm.Parameters.AddWithValue("@msid", ScheduleItemIn.ID);
                                    comm.Parameters.AddWithValue("@isLive", ScheduleItemIn.IsLive);
                                    comm.Parameters.AddWithValue("@rating", ScheduleItemIn.Rating);
                                    comm.ExecuteNonQuery();
                                }

                                // Commits all occurrences together; a failure on any row leaves
                                // none of them saved.
                                mtx.Commit();

                                #endregion  Recurring

                                break;
                        }
                    }
                }

                conn.Close();
            }
        }

        private static void deleteBumperSchedule(ScheduleItem ScheduleItemIn)
        {
            QuickDataHelper.SetDataRecord(String.Format("DELETE FROM bumper_schedule WHERE msid={0};", ScheduleItemIn.ID), true);
        }

        /// <summary>
        /// Same as the next insert, with bumperID as the only extra column.
        /// </summary>
        private static void insertBumperSchedule(ScheduleItem ScheduleItemIn)
        {
            //Set the database table
            var insertCommandString = TalmeviaTableInsertCommandString("bumper_schedule", ", bumperID", ", @bumperID");
            var tagInsertCommandString = TalmeviaTagTableInsertCommandString("bumper");
            int ScheduleId = 0;

            //build and open the database connection
            using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;

                    //build and start a transaction
                    using (MySqlTransaction mtx = conn.BeginTransaction())
                    {
                        comm.Transaction = mtx;

                        //update the database table
                        switch (ScheduleItemIn.RecurrenceState)
                        {
                            case Telerik.Web.UI.RecurrenceState.NotRecurring:
                            case Telerik.Web.UI.RecurrenceState.Exception:
                                comm.CommandText = insertCommandString;

                                //These are the Radscheduler values that require special attention
                                TalmeviaTableCommandPopulater(comm, ScheduleItemIn);
                                comm.Parameters.AddWithValue("@bumperID", ScheduleItemIn.ResourceID);
                                comm.ExecuteNonQuery();

                                //captures the schedule Id of the table
                                ScheduleId = Convert.ToInt32(comm.LastInsertedId);

                                //Adds the tags to the tag table
                                comm.CommandText = tagInsertCommandString;
                                comm.Parameters.AddWithValue("scheduleId", ScheduleId);
                                comm.ExecuteNonQuery();

                                //commit changes
                                mtx.Commit();
                                break;

                            case Telerik.Web.UI.RecurrenceState.RecurrenceMaster:
                                var occurrences = MakeRecurrenceListFromRule(ScheduleItemIn);

                                foreach (var occurrence in occurrences)
                                {
                                    comm.CommandText = insertCommandString;
                                    comm.Parameters.Clear();

                                    //These are the Radscheduler values that require special attention
                                    TalmeviaTableCommandPopulater(comm, ScheduleItemIn, occurrence.StartDate, occurrence.EndDate);
                                    comm.Parameters.AddWithValue("@bumperID", ScheduleItemIn.ResourceID);
                                    comm.ExecuteNonQuery();

                                    //captures the schedule Id of the table
                                    ScheduleId = Convert.ToInt32(comm.LastInsertedId);

                                    //Adds the tags to the tag table
                                    comm.CommandText = tagInsertCommandString;
                                    comm.Parameters.AddWithValue("scheduleId", ScheduleId);
                                    comm.ExecuteNonQuery();
                                }

                                mtx.Commit();
                                break;
                        }
                    }
                }

                //Closes the database connection
                conn.Close();
            }
        }

        private static string TalmeviaTagTableInsertCommandString(string TableNameIn)
        {
            return string.Format(@"INSERT INTO {0}_schedule_tag (`scheduleID`, `tagID`, `key`, `value`, `type`) SELECT @scheduleId, m.`tagID`, t.`key`, m.`value`, t.`type` FROM master_schedule_tag m, {0}_tag t WHERE m.`scheduleID` = @msid AND m.`tagID` = t.`ID`", TableNameIn);
        }

        private static string TalmeviaTableInsertCommandString(string TableNameIn, string AdditionalColumnsIn, string AdditionalValuesIn)
        {
            return string.Format(@"INSERT INTO {0} (start, end, msid, tagTime, clientID{1}) VALUES (@start, @end, @msid, @tagTime, @clientId{2});", TableNameIn, AdditionalColumnsIn, AdditionalValuesIn);
        }

        /// <summary>
        /// Binds the five columns every resource table shares from the item itself, with SponsorId
        /// filling clientID; callers add the type-specific parameters afterwards.
        /// </summary>
        private static void TalmeviaTableCommandPopulater(MySqlCommand CommIn, ScheduleItem SiIn)
        {
            CommIn.Parameters.AddWithValue("@start", SiIn.StartTime);
            CommIn.Parameters.AddWithValue("@end", SiIn.EndTime);
            CommIn.Parameters.AddWithValue("@msid", SiIn.ID);
            CommIn.Parameters.AddWithValue("@tagTime", SiIn.TagTime);
            CommIn.Parameters.AddWithValue("@clientId", SiIn.SponsorId);
        }

        /// <summary>
        /// Overload for recurrences and lower thirds: start and end come from the caller, and the
        /// end is nullable so a lower third without an expiry can be written with no end.
        /// </summary>
        private static void TalmeviaTableCommandPopulater(MySqlCommand CommIn, ScheduleItem SiIn, DateTime CustomStartTime, DateTime? CustomEndTime)
        {
            CommIn.Parameters.AddWithValue("@start", CustomStartTime);
            CommIn.Parameters.AddWithValue("@end", CustomEndTime);
            CommIn.Parameters.AddWithValue("@msid", SiIn.ID);
            CommIn.Parameters.AddWithValue("@tagTime", SiIn.TagTime);
            CommIn.Parameters.AddWithValue("@clientId", SiIn.SponsorId);
        }

        /// <summary>
        /// Expands the item's recurrence rule into start and end pairs, but only for a short
        /// window: occurrences before yesterday are skipped, and once one has been kept the loop
        /// stops at the first occurrence on or after midnight three days ahead. Each end is the
        /// start plus the rule's event duration.
        /// </summary>
        public static List<Occurrence> MakeRecurrenceListFromRule(ScheduleItem SiIn)
        {
            var OccList = new List<Occurrence>();

            var loopCounter = 0;
            foreach (DateTime day in SiIn.RecurrenceRule.Occurrences)
            {
                // DateTime.Today is the server's local midnight, so the window covers yesterday,
                // today and the next two days.
                if (day >= DateTime.Today.AddDays(-1))
                {
                    // loopCounter > 0 ensures at least one occurrence: a weekly rule whose first
                    // time is a month away still yields that one and then stops at the next. For a
                    // daily 09:00 rule the kept days run from yesterday to two days ahead, four
                    // rows in all. The break assumes occurrences arrive in ascending order.
                    if (day >= DateTime.Today.AddDays(3) && loopCounter > 0) break;
                    var ocma = new Occurrence(day, day.Add(SiIn.RecurrenceRule.Range.EventDuration));
                    OccList.Add(ocma);
                    loopCounter++;
                }
            }

            return OccList;
        }

        #endregion

        #region Collision Detection Methods

        /// <summary>
        /// Saves collision records for the msid, fills in a missing channel from master_schedule,
        /// and flags that channel when overlaps exist on a type that forbids them; returns the
        /// overlap count.
        /// </summary>
        private static int InsertCollisions(ScheduleItem siIn)
        {
            try
            {
                var numberOfOverlaps = CollisionManager.SaveCollisions(siIn.ID, siIn.ResourceType);

                //try to determine the channel if it is unknown
                if (siIn.Channel == 0)
                {
                    // The channel read here is written back onto the caller's ScheduleItem; a null
                    // scalar converts to 0, so a missing master row leaves it at 0.
                    var channelCommand = "SELECT resourceChannel FROM master_schedule where id=@msid;";
                    using (var conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
                    {
                        using (var comm = new MySqlCommand(channelCommand, conn))
                        {
                            conn.Open();

                            comm.Parameters.AddWithValue("@msid", siIn.ID);
                            siIn.Channel = Convert.ToInt32(comm.ExecuteScalar());

                            conn.Close();
                        }
                    }
                }

                //update channel if collision is detected on a NoAllowedCollision resource
                if (numberOfOverlaps > 0 && !CollisionManager.IsCollisionAllowed(siIn.ResourceType))
                {
                    // Runs only when there are overlaps and the type forbids collisions, marking
                    // the channel as colliding through ChannelDAO.
                    var mdao = new ChannelDAO();
                    mdao.UpdateChannelCollision(siIn.Channel, true);
                }

                return numberOfOverlaps;
            }
            catch (Exception ex)
            {
                // Marked as recorded and reported before the bare throw rethrows it with its
                // original stack trace.
                ex.Data.Add(RecordedException.RecordedKey, "True");
                ErrorHelper.ReportError(ex, "Collision Record Insertion failed.");
                throw;
            }
        }

        /// <summary>
        /// Wraps the detect-only check with the same mark, report and rethrow handling as
        /// InsertCollisions.
        /// </summary>
        private static bool AllowedCollisionDetecter(ScheduleItem siIn)
        {
            try
            {
                return CollisionManager.AllowedCollisionDetecter(siIn.ID, siIn.ResourceType);
            }
            catch (Exception ex)
            {
                ex.Data.Add(RecordedException.RecordedKey, "True");
                ErrorHelper.ReportError(ex, "Collision Detection failed.");
                throw;
            }
        }
        #endregion

    }
}
