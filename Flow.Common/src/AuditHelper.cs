/*
 * Writes audit events as rows in the sr_audit table, either one at a time or as a batch. AddEntry
 * and the constructor rewrite <b> tags, read the user id from the web session and pass through
 * AddAuditItem, which inserts one row on its own connection. AddEntries inserts a list of
 * AuditItem objects over one connection, with one prepared command, inside a transaction. Database
 * failures are caught, reported through ErrorHelper and returned as AuditResult objects rather
 * than thrown. Class and type are stored by enum member name, and a user or record id of 0 is
 * stored as NULL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using MySql.Data.MySqlClient;

namespace Flow.Common
{
    public class AuditHelper
    {
        /// <summary>
        /// Members are written to aud_class by name through ToString, so renaming one changes what
        /// new rows contain. In each Description the text before the bar is a label and the text
        /// after it names a table or says there is none. The trailing numeric comments mark
        /// implicit ordinal values, and adding a member anywhere but the end shifts every later
        /// value.
        /// </summary>
        [Serializable]
        public enum AuditClass
        {
            [Description("System generated audit only | no table")] System, //0
            [Description("Minor recoverable errors from system only | no table")] Error,
            [Description("Changes to user accounts | sr_users")] UserAccounts,
            [Description("Login events | sr_users")] Login,
            [Description("Preference modification | smc_preferences")] Preferences,
            [Description("Generic configuration | no table")] Configuration,
            [Description("Story modification | story")] Stories,
            [Description("Story topic modification | story_topic")] StoryTopics,
            [Description("Score modification | score")] Scores,
            [Description("Weather modification | weather")] Weather,
            [Description("Financial modification | stock")] Financials,
            [Description("Twitter feed modification | twitter_feed")] TwitterFeed,
            [Description("Twitter moderation | tweet")] Twitter,
            [Description("Facebook feed modification | fb_topic")] FacebookFeed,
            [Description("Facebook moderation | fb_post")] Facebook,
            [Description("Closings modification | closing_institution")] Closings,
            [Description("Promo modification | promo")] Promos,
            [Description("Traffic modification | traffic_report")] Traffic,
            [Description("Ski report modification | ski_report")] SkiReports,
            [Description("Scheduling activities | no table")] Scheduling,
            [Description("Agent audit | no table")] Agents, //20
            [Description("Any playlist modification | no table")] Playlist,
            [Description("Generic predating class | no table")] General,
            [Description("Changes from Flow to On-Air | no table")] OnAir,
            [Description("Elections modification | elc_*")] Elections,
            [Description("Community Event modification | event_*")] Events,
            [Description("Riding modification | elc_riding")] Riding,
            [Description("Candidate modification | elc_candidates")] Candidate,
            [Description("Party modification | elc_party")] Party,
            [Description("Region modification | no table")] Region, //29
            [Description("Riding Group modification | elc_riding_watchitem")] RidingGroup, //30
            [Description("Query modification | query_*")] Query
        }

        /// <summary>
        /// Stored by member name in aud_type, so these three-letter names are the values written to
        /// the database.
        /// </summary>
        [Serializable]
        public enum AuditType
        {
            [Description("Insert Data")]
            INS,
            [Description("Update Data")]
            UPD,
            [Description("Delete Data")]
            DEL,
            [Description("Error")]
            ERR,
            [Description("User Login")]
            LOG,
            [Description("Info")]
            INF,
            [Description("DMan Event")]
            DMN,
            [Description("System Event")]
            SYS
        }

        /// <summary>
        /// Assigned by the constructor once AddAuditItem returns; the AuditResult of that call is
        /// not kept.
        /// </summary>
        public string AuditAdditionStatus { get; set; }

        /// <summary>
        /// Constructing an instance writes an audit row at once. The session entry "uID" supplies
        /// the user id, so this needs HttpContext.Current with a session; outside a request
        /// HttpContext.Current is null and this throws. A null message also throws at Replace.
        /// </summary>
        public AuditHelper(AuditClass aClassIn, AuditType aTypeIn, string aMessageIn, uint aRelatedRecordIn = 0)
        {
            // Bold tags become inline-styled spans, e.g. "<b>Saved</b>" becomes "<span
            // style="font-weight:bold;">Saved</span>"; AddEntry and AuditItem.fixDefinition apply
            // the same rewrite.
            string aMessage = aMessageIn.Replace("<b>", "<span style=\"font-weight:bold;\">");
            aMessage = aMessage.Replace("</b>", "</span>");

            // With no "uID" in the session the row gets user id 0, which AddAuditItem stores as
            // NULL.
            if (HttpContext.Current.Session["uID"] != null)
            {
                // Convert.ToInt32 throws if the session value cannot be converted to an int.
                AddAuditItem(aClassIn, aTypeIn, aMessage, Convert.ToInt32(HttpContext.Current.Session["uID"]), aRelatedRecordIn);
            }
            else
            {
                AddAuditItem(aClassIn, aTypeIn, aMessage, 0, aRelatedRecordIn);
            }
            AuditAdditionStatus = "Audit record has been added";
        }

        /// <summary>
        /// Add multiple AuditItems as one transaction.
        /// </summary>
        public static List<AuditResult> AddEntries(List<AuditItem> auditItems)
        {
            // The list gets one entry per item, in order, and is empty if auditItems is empty.
            List<AuditResult> allResult = new List<AuditResult>();
            // One connection and one transaction serve every item, so the statement is built and
            // prepared only once.
            using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                string sql = "INSERT INTO sr_audit (aud_date, aud_class, aud_type, aud_event, aud_user, aud_relatedRecord) VALUES (NOW(), @audclass, @audtype, @audevent, @auduser, @audrelatedRecord)";

                conn.Open();
                AuditResult result = null;
                using (MySqlTransaction transaction = conn.BeginTransaction())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // Parameters are added once with placeholder values so the command can be
                        // prepared; each pass of the loop overwrites only their Value.
                        cmd.Parameters.AddWithValue("audclass", "");
                        cmd.Parameters.AddWithValue("audtype", "");
                        cmd.Parameters.AddWithValue("audevent", "");
                        cmd.Parameters.AddWithValue("auduser", 0);
                        cmd.Parameters.AddWithValue("audrelatedRecord", 0);

                        cmd.Prepare();   // Prepares the statement for execution

                        foreach (AuditItem item in auditItems)
                        {
                            cmd.Parameters["audclass"].Value = item.ClassType.ToString();
                            cmd.Parameters["audtype"].Value = item.AuditType.ToString();
                            cmd.Parameters["audevent"].Value = item.Definition;

                            // A UserID of 0 writes NULL to aud_user, while a UserID of 57 writes
                            // 57.
                            if (item.UserID == 0)
                                cmd.Parameters["auduser"].Value = null;
                            else
                                cmd.Parameters["auduser"].Value = item.UserID;

                            // A RecordID of 0 likewise becomes NULL in aud_relatedRecord.
                            if (item.RecordID == 0)
                                cmd.Parameters["audrelatedRecord"].Value = null;
                            else
                                cmd.Parameters["audrelatedRecord"].Value = item.RecordID;

                            // A failure on one item is caught here and recorded as a failed
                            // AuditResult carrying the exception message, and the loop goes on
                            // with the next item.
                            try
                            {
                                cmd.ExecuteNonQuery();
                                result = new AuditResult();
                            }
                            catch (MySqlException mysqlex)
                            {
                                result = new AuditResult(false, "Audit record was not saved. " + mysqlex.Message);
                                // MySQL error 1142 yields a failed result without a call to
                                // ErrorHelper; every other MySqlException is reported as well.
                                if (mysqlex.Number != 1142)
                                {
                                    ErrorHelper.ReportError(mysqlex, cmd.CommandText);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions that are not MySqlException are always reported.
                                ErrorHelper.ReportError(ex, cmd.CommandText);
                                result = new AuditResult(false, "Audit record was not saved. " + ex.Message);
                            }
                            allResult.Add(result);
                        }
                        // Reached once every item has been tried, because no exception leaves the
                        // loop. An exception from Open, BeginTransaction, Prepare or Commit is not
                        // caught and reaches the caller.
                        transaction.Commit();
                    }
                }
                conn.Close();
            } 
            return allResult;
        }

        /// <summary>
        /// Does the same session lookup and tag rewrite as the constructor, but returns the
        /// AuditResult so the caller can see whether the row was saved. Needs HttpContext.Current
        /// and its session.
        /// </summary>
        public static AuditResult AddEntry(AuditClass aClassIn, AuditType aTypeIn, string aMessageIn, uint aRelatedRecordIn = 0)
        {
            string aMessage = aMessageIn.Replace("<b>", "<span style=\"font-weight:bold;\">");
            aMessage = aMessage.Replace("</b>", "</span>");
            int userId = HttpContext.Current.Session["uID"] == null ? 0 : Convert.ToInt32(HttpContext.Current.Session["uID"]);
            AuditResult res = AddAuditItem(aClassIn, aTypeIn, aMessage, userId, aRelatedRecordIn);
            return res;
        }

        /// <summary>
        /// Inserts one row on a fresh connection. The result starts as success and is replaced by a
        /// failure on any exception from ExecuteNonQuery, so insert errors never reach the caller.
        /// An exception from opening the connection is not caught.
        /// </summary>
        private static AuditResult AddAuditItem(AuditClass classType, AuditType auditType, string auditDefinition, int userID = 0, uint recordID = 0)
        {
            using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
            {
                string sql = "INSERT INTO sr_audit (aud_date, aud_class, aud_type, aud_event, aud_user, aud_relatedRecord) VALUES (NOW(), @audclass, @audtype, @audevent, @auduser, @audrelatedRecord)";
                AuditResult result = new AuditResult();

                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("audclass", classType.ToString());
                    cmd.Parameters.AddWithValue("audtype", auditType.ToString());
                    cmd.Parameters.AddWithValue("audevent", auditDefinition);

                    // A userID of 0 and a recordID of 0 are written as NULL, so 0 cannot be stored
                    // as a real id in either column.
                    if (userID == 0)
                        cmd.Parameters.AddWithValue("auduser", null);
                    else
                        cmd.Parameters.AddWithValue("auduser", userID);

                    if (recordID == 0)
                        cmd.Parameters.AddWithValue("audrelatedRecord", null);
                    else
                        cmd.Parameters.AddWithValue("audrelatedRecord", recordID);

                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (MySqlException mysqlex)
                    {
                        result = new AuditResult(false, "Audit record was not saved. " + mysqlex.Message);
                        if (mysqlex.Number != 1142)
                        {
                            ErrorHelper.ReportError(mysqlex, cmd.CommandText);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.ReportError(ex, cmd.CommandText);
                        result = new AuditResult(false, "Audit record was not saved. " + ex.Message);
                    }
                }
                conn.Close();
                return result;
            }
        }

        /// <summary>
        /// One pending row for AddEntries; its fields map directly onto the insert parameters.
        /// </summary>
        public class AuditItem
        {
            public AuditClass ClassType;
            /// <summary>
            /// Both constructors overwrite this default.
            /// </summary>
            public AuditType AuditType = AuditType.LOG;
            public string Definition = string.Empty;
            public int UserID;
            public uint RecordID;

            /// <summary>
            /// Takes the user id from the session as AddEntry does, so it needs
            /// HttpContext.Current. RecordID stays 0 and is stored as NULL.
            /// </summary>
            public AuditItem(AuditClass classType, AuditType auditType, string auditDefinition)
            {
                ClassType = classType;
                AuditType = auditType;
                Definition = fixDefinition(auditDefinition);
                UserID = HttpContext.Current.Session["uID"] == null ? 0 : Convert.ToInt32(HttpContext.Current.Session["uID"]);
            }

            /// <summary>
            /// Uses the given userID without touching the session, so it can be built outside a web
            /// request.
            /// </summary>
            public AuditItem(AuditClass classType, AuditType auditType, string auditDefinition, int userID, uint recordID = 0)
            {
                ClassType = classType;
                AuditType = auditType;
                Definition = fixDefinition(auditDefinition);
                UserID = userID;
                RecordID = recordID;
            }

            /// <summary>
            /// Applies the same &lt;b&gt; rewrite as the static methods; a null definition throws
            /// here.
            /// </summary>
            private string fixDefinition(string strDef)
            {
                return strDef.Replace("<b>", "<span style=\"font-weight:bold;\">").Replace("</b>", "</span>");
            }
        }
        /// <summary>
        /// Outcome of one insert; when Success is false, Message holds the exception text.
        /// </summary>
        public class AuditResult
        {
            public readonly bool Success;
            public readonly string Message;

            public AuditResult(bool result, string msg)
            {
                Success = result;
                Message = msg;
            }
            /// <summary>
            /// The success case, with a fixed message.
            /// </summary>
            public AuditResult()
            {
                Success = true;
                Message = "Audit record was added.";
            }
        }

        
    }
}
