/*
 * Reads and writes named snipe records in the MySQL tables `snipe_named`, `snipe_named_tag` and
 * `snipe_named_channel`, joining `snipe`, `client` and `channel` for the listings. Each public
 * reader opens its own connection and maps rows through the base class's nullable-column helpers.
 * Most readers report failures with the HTML-encoded SQL and rethrow them as RecordedException.
 * AddSnipe and UpdateSnipe first check that the name is unique, then run the record, tag and
 * channel writes on one command, on a connection with an open transaction. The private helpers
 * InsertTags, UpdateTags, ProcessChannels and GetChannelIDs each clear and rebuild that command's
 * parameters and text before use. A duplicate name skips every write and throws after the
 * transaction closes; a successful write adds an audit item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

using System.Web;
using System.Web.Script.Serialization;
using Flow.Common;
using Flow.Data;
using Flow.FlowCode.Tag;

namespace Flow.FlowCode
{
    /// <summary>
    /// Responsible for the CRUD operations for the Named Snipe and it's collateral
    /// </summary>
    public class NamedSnipeDAO : BaseDAO
    {
        #region SQL
        #region Named Snipe related
        /// <summary>
        /// Retrieve skeletal list of the snipes
        /// </summary>
        /// <returns></returns>
        public List<NamedSnipe> GetSnipeList()
        {
            // The nine columns are selected in a fixed order, and the reader below reads them by
            // position 0 to 8, so a reordering here must be matched there.
            string sql = "" +
                "SELECT `ID`, `name`, `description`, `clientID`, `tagtime`, `snipeID`, `start`, `expiry`, `allChannels` " +
                "FROM `snipe_named`";

            // If the table has no rows, an empty list is returned, never null.
            List<NamedSnipe> list = new List<NamedSnipe>();
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        conn.Open();
                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Each row becomes one NamedSnipe. The description, client, tag
                                // time, start and expiry columns go through helpers that accept
                                // NULL; ID, name, snipe ID and allChannels are read directly.
                                NamedSnipe s = new NamedSnipe();
                                s.Id = rdr.GetInt32(0);
                                s.Name = rdr.GetString(1);
                                s.Description = GetNullableString(rdr, 2);
                                s.ClientId = GetNullableInt(rdr, 3);
                                s.TagTime = GetNullableTimeSpan(rdr, 4);
                                s.SnipeId = rdr.GetInt32(5);
                                s.Start = GetNullableDateTime(rdr, 6);
                                s.Expiry = GetNullableDateTime(rdr, 7);
                                s.AllChannels = rdr.GetBoolean(8);

                                list.Add(s);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failing SQL is HTML-encoded for the error report, and the original exception
                // is replaced, so callers see only the generic RecordedException message.
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw new RecordedException("An error occurred while retrieving the named snipe list. Details will be added to the error report.");
            }
            return list;
        }

        /// <summary>
        /// Retrieve skeletal list of the snipes
        /// </summary>
        /// <returns></returns>
        public List<ChannelNamedSnipe> GetSnipeList(bool expandChannels, string gridFilter, string channelList)
        {
            // Returns one ChannelNamedSnipe per named snipe, built by folding the several rows a
            // snipe produces (one per channel) into a single entry.
            string sql = "";
            string channelsClause = "";
            // The comma-separated channel list is trimmed part by part and non-integer parts are
            // dropped. For example, "3, x,7" gives " AND ch.`ID` in (3,7)", and "x" alone gives
            // "in (NULL)", which matches no channel. A null or empty list adds no filter.
            if (!string.IsNullOrEmpty(channelList))
            {
                List<string> ids = new List<string>();
                foreach (string part in channelList.Split(','))
                {
                    int id;
                    if (int.TryParse(part.Trim(), out id))
                    {
                        ids.Add(id.ToString());
                    }
                }
                channelsClause = string.Format(" AND ch.`ID` in ({0})", ids.Count > 0 ? string.Join(",", ids) : "NULL");
            }
            if (expandChannels)
            {
                // Expanded query: the first branch joins each snipe to its listed, non-deleted
                // channels. The second joins every allChannels snipe to every non-deleted channel.
                // The channel filter is substituted into both `{0}` places, so it limits which
                // channel rows appear. ORDER BY 2, 3, 1, 14 sorts by name, description, ID, then
                // channel name, which keeps all rows of one ID adjacent, as the grouping loop
                // requires.
                sql = @"
SELECT 
        sn.`ID`, 
        sn.`name`, 
        sn.`description`, 
        sn.`clientID`, 
        sn.`tagtime`, 
        sn.`snipeID`, 
        sn.`start`, 
        sn.`expiry`, 
        sn.`allChannels`, 
        s.`scene`,
        IFNULL(cl.`name`, '') clientName, 
        IFNULL(cl.`code`, '') clientCode,
        ch.`ID` channelId,
        ch.`name` channelName,
        (SELECT COUNT(*) FROM `snipe_named_tag` t WHERE t.`namedID` = sn.`ID`) cntTags
    FROM `snipe_named` sn 
    JOIN `snipe` s ON sn.`snipeID` = s.`ID`
    LEFT OUTER JOIN `client` cl ON sn.`clientID` = cl.`ID`
    JOIN `snipe_named_channel` snc ON sn.`ID` = snc.`snipeNamedID` 
    JOIN `channel` ch ON snc.`channelID` = ch.`ID` AND ch.`deleted` = 0 {0}
UNION SELECT 
        sn.`ID`, 
        sn.`name`, 
        sn.`description`, 
        sn.`clientID`, 
        sn.`tagtime`, 
        sn.`snipeID`, 
        sn.`start`, 
        sn.`expiry`, 
        sn.`allChannels`, 
        s.`scene`,
        IFNULL(cl.`name`, '') clientName, 
        IFNULL(cl.`code`, '') clientCode,
        ch.`ID` channelId,
        ch.`name` channelName,
        (SELECT COUNT(*) FROM `snipe_named_tag` t WHERE t.`namedID` = sn.`ID`) cntTags
    FROM `snipe_named` sn 
    JOIN `snipe` s ON sn.`snipeID` = s.`ID`
    LEFT OUTER JOIN `client` cl ON sn.`clientID` = cl.`ID`
    JOIN `channel` ch ON sn.`allChannels` = 1 AND ch.`deleted` = 0  {0}
    ORDER BY 2, 3, 1, 14
";
            }
            else
            {
                // Collapsed query: the filter sits inside EXISTS, so a listed snipe is kept if any
                // of its channels matches, and all its non-deleted channels are still joined. The
                // allChannels branch has no filter and returns one row with channelId 0 and name
                // 'All'.
                sql = @"
SELECT 
        sn.`ID`, 
        sn.`name`, 
        sn.`description`, 
        sn.`clientID`, 
        sn.`tagtime`, 
        sn.`snipeID`, 
        sn.`start`, 
        sn.`expiry`, 
        sn.`allChannels`, 
        s.`scene`,
        IFNULL(cl.`name`, '') clientName, 
        IFNULL(cl.`code`, '') clientCode,
        chg.`ID` channelId,
        chg.`name`  channelName,
        (SELECT COUNT(*) FROM `snipe_named_tag` t WHERE t.`namedID` = sn.`ID`) cntTags
    FROM `snipe_named` sn 
    JOIN `snipe` s ON sn.`snipeID` = s.`ID`
    LEFT OUTER JOIN `client` cl ON sn.`clientID` = cl.`ID`
    JOIN `snipe_named_channel` snc ON sn.`ID` = snc.`snipeNamedID` 
    JOIN `channel` chg ON snc.`channelID` = chg.`ID` AND chg.`deleted` = 0
    WHERE  EXISTS (SELECT 1 FROM `snipe_named_channel` xnc, `channel` ch WHERE sn.`ID` = xnc.`snipeNamedID` AND xnc.`channelID` = ch.`ID` AND ch.`deleted` = 0 {0})
UNION SELECT 
        sn.`ID`, 
        sn.`name`, 
        sn.`description`, 
        sn.`clientID`, 
        sn.`tagtime`, 
        sn.`snipeID`, 
        sn.`start`, 
        sn.`expiry`, 
        sn.`allChannels`, 
        s.`scene`,
        IFNULL(cl.`name`, '') clientName, 
        IFNULL(cl.`code`, '') clientCode,
        0 channelId,
        'All' channelName,
        (SELECT COUNT(*) FROM `snipe_named_tag` t WHERE t.`namedID` = sn.`ID`) cntTags
    FROM `snipe_named` sn 
    JOIN `snipe` s ON sn.`snipeID` = s.`ID`
    LEFT OUTER JOIN `client` cl ON sn.`clientID` = cl.`ID`
    WHERE sn.`allChannels` = 1 
    ORDER BY 2, 3, 1, 14
";
            }

            List<ChannelNamedSnipe> list = new List<ChannelNamedSnipe>();
            try
            {
                ChannelDAO cdao = new ChannelDAO();
                // The count from GetChannelCount(true) is used only to choose between "All
                // channels" and an empty label for allChannels entries.
                uint cTotal = cdao.GetChannelCount(true);
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    // string.Format fills every `{0}` in the chosen query with the same channel
                    // clause, or with nothing.
                    using (MySqlCommand cmd = new MySqlCommand(string.Format(sql, channelsClause), conn))
                    {
                        conn.Open();
                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            // prevRecord starts at 0, so a first row with a nonzero ID starts a
                            // new entry; this placeholder object is never added to the list.
                            ChannelNamedSnipe s = new ChannelNamedSnipe();
                            int prevRecord = 0;
                            int curRecord = 0;
                            while (rdr.Read())
                            {
                                curRecord = rdr.GetInt32(0);
                                // A change of ID starts a new entry. Because the rows are ordered
                                // so each ID's rows are adjacent, every snipe gets exactly one
                                // entry.
                                if (curRecord != prevRecord)
                                {
                                    s = new ChannelNamedSnipe();
                                    list.Add(s);
                                    s.Id = curRecord;
                                    s.Name = rdr.GetString(1);
                                    s.Description = GetNullableString(rdr, 2);
                                    s.ClientId = GetNullableInt(rdr, 3);
                                    s.TagTime = GetNullableTimeSpan(rdr, 4);
                                    s.SnipeId = rdr.GetInt32(5);
                                    s.Start = GetNullableDateTime(rdr, 6);
                                    s.Expiry = GetNullableDateTime(rdr, 7);
                                    s.AllChannels = rdr.GetBoolean(8);
                                    s.SnipeName = rdr.GetString(9);
                                    s.ClientName = rdr.GetString(10);
                                    s.ClientCode = rdr.GetString(11);
                                    s.ChannelId = rdr.GetInt32(12);
                                    s.ChannelName = rdr.GetString(13);
                                    s.DynamicTagCount = rdr.GetInt32(14);
                                    // A row that carries a real channel ID has ChannelId reset to
                                    // 0 and a ChannelNames list started with that name. Rows from
                                    // the collapsed 'All' branch carry 0 and leave ChannelNames
                                    // null, which marks them as allChannels entries further down.
                                    if (s.ChannelId != 0)
                                    {
                                        s.ChannelId = 0;
                                        s.ChannelNames = new List<string>();
                                        s.ChannelNames.Add(s.ChannelName);
                                    }
                                }
                                else
                                {
                                    // Further rows with the same ID add only their channel name;
                                    // every other field was taken from the first row.
                                    s.ChannelNames.Add(rdr.GetString(13));
                                }

                                // The label is recomputed after every row, so the last row of an
                                // ID decides it. For example, three channel rows end as "3
                                // channels", while a single channel keeps that channel's own name.
                                // In expanded mode, ChannelName stays the first channel's name.
                                if (!expandChannels)
                                {
                                    if (s.ChannelNames != null)
                                    {
                                        if (s.ChannelNames.Count > 1)
                                        {
                                            s.ChannelName = string.Format("{0} channels", s.ChannelNames.Count);
                                        }
                                    }
                                    else
                                    {
                                        // A null ChannelNames means the entry came from the 'All'
                                        // row.
                                        s.ChannelName = (cTotal > 1) ? "All channels" : "";
                                    }
                                }

                                prevRecord = curRecord;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw new RecordedException("An error occurred while retrieving the channel named snipe list. Details will be added to the error report.");
            }
            return list;
        }

        /// <summary>
        /// Retrieve the snipe details that can be edited on the form
        /// </summary>
        /// <param name="namedSnipeId"></param>
        /// <returns></returns>
        public NamedSnipe GetSnipe(int namedSnipeId)
        {
            // Joins `snipe` to add its nextTags flag and tagCount, which the list queries do not
            // read; the reader uses positions 0 to 10 in this order.
            string sql = "SELECT n.`ID`, n.`name`, n.`description`, n.`clientID`, n.`tagtime`, n.`snipeID`, s.`nextTags`, s.`tagCount`, n.`start`, n.`expiry`, n.`allChannels` " +
                "FROM `snipe_named` n, `snipe` s WHERE n.`ID`=@namedSnipeId AND n.`snipeID` = s.`ID` ";

            // Stays null when no row has the given ID, so callers get null rather than an
            // exception.
            NamedSnipe s = null;
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    conn.Open();

                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("namedSnipeId", namedSnipeId);

                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            if (rdr.Read())
                            {
                                s = new NamedSnipe();
                                s.Id = rdr.GetInt32(0);
                                s.Name = rdr.GetString(1);
                                s.Description = GetNullableString(rdr, 2);
                                s.ClientId = GetNullableInt(rdr, 3);
                                s.TagTime = GetNullableTimeSpan(rdr, 4);
                                s.SnipeId = rdr.GetInt32(5);
                                s.HasNextTags = rdr.GetBoolean(6);
                                s.DynamicTagCount = rdr.GetInt32(7);
                                s.Start = GetNullableDateTime(rdr, 8);
                                s.Expiry = GetNullableDateTime(rdr, 9);
                                s.AllChannels = rdr.GetBoolean(10);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw new RecordedException("An error occurred while retrieving the named snipe. Details will be added to the error report.");
            }

            return s;
        }

        /// <summary>
        /// Get the tags for the current named snipe
        /// </summary>
        /// <param name="namedSnipeId"></param>
        /// <returns></returns>
        public List<TagValue> GetTags(int namedSnipeId)
        {
            // Unlike the other readers, this method has no try/catch, so a database error reaches
            // the caller unwrapped and is not reported.
            string sql = string.Format(@"SELECT t.`ID`, t.`tagID`, t.`key`, t.`value`, t.`type` FROM `snipe_named_tag` t  WHERE t.`namedID` = {0};", namedSnipeId);

            List<TagValue> list = new List<TagValue>();
            using (MySqlConnection conn = GetMySQLConnection())
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    using (MySqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Each TagValue is tied back to the requested snipe, and the key and
                            // type are written both to the value and to its nested Tag.
                            TagValue tv = new TagValue();
                            tv.RelatedRecordId = namedSnipeId;
                            tv.Id = rdr.GetInt32(0);
                            tv.Tag.Id = rdr.GetInt32(1);
                            tv.Key = tv.Tag.Key = rdr.GetString(2);
                            tv.Value = rdr.GetString(3);
                            tv.DataType = tv.Tag.DataType = rdr.GetString(4);
                            list.Add(tv);
                        }
                    }
                }
                conn.Close();
            }

            return list;
        }

        /// <summary>
        /// Delete the Snipe with the given ID
        /// </summary>
        /// <param name="namedSnipeId"></param>
        /// <returns></returns>
        public void DeleteSnipe(int namedSnipeId)
        {
            // Deletes only the `snipe_named` row with this ID; an unknown ID affects no rows and
            // raises no error.
            string sql = "" +
                "DELETE FROM `snipe_named` WHERE `ID`=@namedSnipeId";

            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("namedSnipeId", namedSnipeId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw new RecordedException("An error occurred while deleting the named snipe. Details will be added to the error report.");
            }
        }

        /// <summary>
        /// Add a new snipe
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public int AddSnipe(NamedSnipe s, List<TagEditorItem> tags, List<int> channelIDs)
        {
            string sql = "INSERT INTO `snipe_named` " +
                "(`name`, `description`, `clientID`, `snipeID`, `tagTime`, `start`, `expiry`, `allChannels`) VALUES( " +
                "@name, @desc, @clientId, @snipeId, @tagTime, @start, @expiry, @allChannels);";

            // sqlCheckUnique also tracks the statement currently running; it is reassigned before
            // each step, so the catch block reports the SQL of the step that failed.
            string sqlCheckUnique = this.sqlCheckDuplicateName;
            int dup = 0; // assume NOT a duplicate

            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    conn.Open();
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        // The ID parameter is 0, so the check counts every existing row with the
                        // same name whose ID is not 0.
                        using (MySqlCommand cmd = new MySqlCommand(sqlCheckUnique, conn))
                        {
                            cmd.Parameters.AddWithValue("namedSnipeId", 0);
                            cmd.Parameters.AddWithValue("name", s.Name);
                            dup = Convert.ToInt32(cmd.ExecuteScalar());

                            // On a duplicate, every write is skipped; the transaction commits with
                            // nothing in it, and the exception is thrown after the using blocks
                            // close.
                            if (dup == 0)
                            {
                                // The name and namedSnipeId parameters bound for the check stay on
                                // the command, so only the remaining insert values are added here.
                                cmd.CommandText = sqlCheckUnique = sql;
                                cmd.Parameters.AddWithValue("desc", s.Description);
                                // A null ClientId is turned into 0 before it goes to
                                // SetNullableParameter, which also receives 0 as its last
                                // argument.
                                SetNullableParameter(cmd, "clientId", s.ClientId ?? 0, 0);
                                cmd.Parameters.AddWithValue("snipeId", s.SnipeId);
                                cmd.Parameters.AddWithValue("tagTime", s.TagTime);
                                cmd.Parameters.AddWithValue("start", s.Start);
                                cmd.Parameters.AddWithValue("expiry", s.Expiry);
                                cmd.Parameters.AddWithValue("allChannels", s.AllChannels);

                                // Exactly one row must be inserted. Otherwise the exception leaves
                                // the transaction uncommitted, so disposing it rolls back.
                                if (cmd.ExecuteNonQuery() != 1)
                                {
                                    throw new Exception(string.Format("Failed creating the named snipe record {0}.", s.Name));
                                }

                                // The new ID must be read before the tag and channel inserts,
                                // which key their rows on it.
                                s.Id = GetAssignedId(cmd);

                                sqlCheckUnique = this.sqlAddTag;
                                InsertTags(cmd, s.Id, tags);

                                // For an allChannels snipe, the channel list is ignored. Otherwise
                                // the old list is empty, so ProcessChannels only inserts.
                                if (!s.AllChannels)
                                {
                                    ProcessChannels(cmd, s.Id, channelIDs, new List<int>());
                                }
                            }
                        }
                        tran.Commit();

                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sqlCheckUnique));
                throw new RecordedException(string.Format("Failed creating the named snipe record for {0}.", s.Name));
            }
            
            // The duplicate error is thrown outside the try, so it is neither reported nor wrapped
            // in RecordedException.
            if (dup > 0) // but throw if a duplicate
            {
                throw new Exception("Duplicate name. Please change and try again.");
            }

            // The audit item is written only after a successful insert, with the name and
            // description in bold.
            base.AddAuditItem(base.GetUserId(), Flow.Common.AuditHelper.AuditType.INS, string.Format("added the {0} named snipe with description: {1}", base.ApplyBold(s.Name), base.ApplyBold(s.Description)));
            return s.Id;
        }

        /// <summary>
        /// Excludes the row with the given ID, so an update does not count its own name. AddSnipe
        /// passes 0 instead.
        /// </summary>
        private readonly string sqlCheckDuplicateName = "SELECT COUNT(*) FROM `snipe_named` WHERE `ID` <> @namedSnipeId && `name` = @name;";
        private readonly string sqlAddTag = "INSERT INTO `snipe_named_tag` (`namedID`, `tagID`, `key`, `value`, `type`) VALUES( @namedSnipeId, @tagId, @key, @value, @type);";


        /// <summary>
        /// Does nothing for a null or empty list, leaving the command as it was. The initial
        /// parameter values only give each parameter a value and type so the statement can be
        /// prepared. Every value except namedSnipeId is overwritten for each tag, which is then
        /// inserted as its own row.
        /// </summary>
        private void InsertTags(MySqlCommand cmd, int namedSnipeId, List<TagEditorItem> tags)
        {
            if ((tags != null) && (tags.Count > 0))
            {
                cmd.Parameters.Clear(); // reset the parameters
                cmd.Parameters.AddWithValue("namedSnipeId", namedSnipeId);
                cmd.Parameters.AddWithValue("tagId", 99);
                cmd.Parameters.AddWithValue("key", "key");
                cmd.Parameters.AddWithValue("value", "value");
                cmd.Parameters.AddWithValue("type", "text");
                cmd.CommandText = this.sqlAddTag;
                cmd.Prepare();

                foreach (TagEditorItem tv in tags)
                {
                    cmd.Parameters["tagId"].Value = tv.TagId;
                    cmd.Parameters["key"].Value = tv.Key;
                    cmd.Parameters["value"].Value = tv.Value;
                    cmd.Parameters["type"].Value = tv.DataType;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Applies the difference between the two lists. For example, new [1,2,3] against old [2,4]
        /// inserts channels 1 and 3 and deletes 4. If both lists are empty, or the ID is not
        /// positive, nothing runs.
        /// </summary>
        private void ProcessChannels(MySqlCommand cmd, int namedSnipeId, List<int> newChannels, List<int> oldChannels)
        {
            if (newChannels.Count > 0 || oldChannels.Count > 0)
            {
                if (namedSnipeId > 0)
                {
                    // add new records to the snipeNamedChannel table
                    cmd.Parameters.Clear(); // reset the parameters
                    cmd.Parameters.AddWithValue("namedSnipeId", namedSnipeId);
                    cmd.Parameters.AddWithValue("channelID", 99);
                    cmd.CommandText = "INSERT INTO  `snipe_named_channel` (`snipeNamedID`, `channelID`) VALUES (@namedSnipeId, @channelID);";
                    cmd.Prepare();

                    foreach (int chanId in newChannels)
                    {
                        if (!oldChannels.Contains(chanId))
                        {
                            cmd.Parameters["channelID"].Value = chanId;
                            cmd.ExecuteNonQuery();
                        }
                    }


                    // delete records no longer in the snipeNamedChannel table
                    cmd.CommandText = "DELETE FROM `snipe_named_channel` WHERE `snipeNamedID` = @namedSnipeId AND `channelID` = @channelID;";
                    // The delete reuses the namedSnipeId and channelID parameters set up for the
                    // insert; only channelID changes per row.
                    cmd.Prepare();
                    foreach (int chanId in oldChannels)
                    {
                        if (!newChannels.Contains(chanId))
                        {
                            cmd.Parameters["channelID"].Value = chanId;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current channel IDs through the caller's command, clearing its parameters and
        /// replacing its text. An ID of 0 or less returns an empty list without a query.
        /// </summary>
        private List<int> GetChannelIDs(MySqlCommand cmd, int namedSnipeId)
        {
            List<int> list = new List<int>();
            if (namedSnipeId > 0)
            {
                cmd.Parameters.Clear(); // reset the parameters
                cmd.Parameters.AddWithValue("namedSnipeId", namedSnipeId);
                cmd.CommandText = "SELECT `channelID` FROM `snipe_named_channel` WHERE `snipeNamedID` = @namedSnipeId;";
                using (MySqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        list.Add(rdr.GetInt32(0));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Update the existing snipe
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public int UpdateSnipe(NamedSnipe s, List<TagEditorItem> tags, List<int> channelIDs)
        {
            // The stored record is read first, on its own connection, so that a change of SnipeId
            // can be detected and the old name used in the error message.
            NamedSnipe oldSnipe = GetSnipe(s.Id);

            string sql = "UPDATE `snipe_named` SET " +
                "`name`=@name, `description`=@desc, `clientID`=@clientId, `snipeID`=@snipeId, `tagTime`=@tagTime, `start`=@start, `expiry`=@expiry, `allChannels`=@allChannels WHERE `ID`=@namedSnipeId;";

            string sqlCheckUnique = sqlCheckDuplicateName;
            int dup = 0; // assume NOT a duplicate

            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    conn.Open();
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        using (MySqlCommand cmd = new MySqlCommand(sqlCheckUnique, conn))
                        {
                            // Passing the record's own ID excludes it from the duplicate-name
                            // count.
                            cmd.Parameters.AddWithValue("namedSnipeId", s.Id);
                            cmd.Parameters.AddWithValue("name", s.Name);
                            dup = Convert.ToInt32(cmd.ExecuteScalar());

                            if (dup == 0)
                            {
                                cmd.CommandText = sqlCheckUnique = sql;
                                cmd.Parameters.AddWithValue("desc", s.Description);
                                SetNullableParameter(cmd, "clientId", s.ClientId ?? 0, 0);
                                cmd.Parameters.AddWithValue("snipeId", s.SnipeId);
                                cmd.Parameters.AddWithValue("tagTime", s.TagTime);
                                cmd.Parameters.AddWithValue("start", s.Start);
                                cmd.Parameters.AddWithValue("expiry", s.Expiry);
                                cmd.Parameters.AddWithValue("allChannels", s.AllChannels);

                                // Only a negative result fails, so an update that matches or
                                // changes no rows still goes on to the tag and channel steps.
                                if (cmd.ExecuteNonQuery() < 0)
                                {
                                    throw new Exception(string.Format("Failed updating the named snipe record {0}.", s.Name));
                                }

                                // If the snipe ID changed, every tag of this named snipe is
                                // deleted using the namedSnipeId parameter still bound from the
                                // check, and the given tags are inserted in their place.
                                if (oldSnipe.SnipeId != s.SnipeId)
                                {
                                    // delete old tags & re-add (assign) new snipe's tags.
                                    cmd.CommandText = sqlCheckUnique = sqlDelTags;
                                    cmd.ExecuteNonQuery();
                                    sqlCheckUnique = this.sqlUpdTag;
                                    InsertTags(cmd, s.Id, tags);
                                }
                                else
                                {
                                    // just update tag values.
                                    sqlCheckUnique = this.sqlUpdTag;
                                    // With the same snipe ID, only each tag's value is rewritten,
                                    // by tag-value ID; keys and types stay as stored.
                                    UpdateTags(cmd, s.Id, tags);
                                }

                                // GetChannelIDs runs first and returns the stored channel list
                                // before ProcessChannels resets the same command. Unlike AddSnipe,
                                // this step runs even for an allChannels snipe.
                                ProcessChannels(cmd, s.Id, channelIDs, GetChannelIDs(cmd, s.Id));
                            }
                        }
                        tran.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sqlCheckUnique));
                throw new RecordedException(string.Format("Failed updating the named snipe record for {0}.", oldSnipe.Name));
            }
            
            // As in AddSnipe, the duplicate error comes after the transaction closes and is not
            // wrapped or reported.
            if (dup > 0) // but throw if a duplicate
            {
                throw new Exception("Duplicate name. Please change and try again.");
            }

            base.AddAuditItem(base.GetUserId(), Flow.Common.AuditHelper.AuditType.UPD, string.Format("updated the {0} named snipe", base.ApplyBold(s.Name)));
            return s.Id;
        }

        private readonly string sqlUpdTag = "UPDATE `snipe_named_tag` SET `value` = @value WHERE `ID`= @tagValueId;";
        private readonly string sqlDelTags = "DELETE FROM `snipe_named_tag` WHERE `namedID`= @namedSnipeId;";

        /// <summary>
        /// Does nothing for a null or empty list. For each tag, its Id selects the
        /// `snipe_named_tag` row and only the value column is set.
        /// </summary>
        private void UpdateTags(MySqlCommand cmd, int namedSnipeId, List<TagEditorItem> tags)
        {
            if ((tags != null) && (tags.Count > 0))
            {
                cmd.Parameters.Clear(); // reset the parameters
                cmd.Parameters.AddWithValue("namedSnipeId", namedSnipeId);
                cmd.Parameters.AddWithValue("tagValueId", 99);
                cmd.Parameters.AddWithValue("value", "value");
                cmd.CommandText = this.sqlUpdTag;
                cmd.Prepare();

                foreach (TagEditorItem tv in tags)
                {
                    cmd.Parameters["tagValueId"].Value = tv.Id;
                    cmd.Parameters["value"].Value = tv.Value;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Opens its own connection, unlike GetChannelIDs, which borrows the caller's command. An
        /// ID of 0 or less returns an empty list without touching the database, and errors are not
        /// caught.
        /// </summary>
        public List<int> GetChannelIdList(int namedSnipeId)
        {
            List<int> idList = new List<int>();
            if (namedSnipeId > 0)
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = "SELECT `channelID` FROM `snipe_named_channel` WHERE `snipeNamedID` = @namedSnipeId;";
                        cmd.Parameters.AddWithValue("namedSnipeId", namedSnipeId);
                        using (MySqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                idList.Add(rdr.GetInt32(0));
                            }
                        }
                        conn.Close();
                    }
                }
            }
            return idList;
        }
        #endregion
        #endregion
    }
}
