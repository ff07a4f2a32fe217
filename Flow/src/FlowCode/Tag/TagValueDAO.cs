/*
 * Reads and writes the dynamic field (tag) values attached to one record, stored in one of several
 * per-type tag tables, and builds the item lists the tag editor shows. The constructor opens a
 * MySQL connection that the instance keeps for its whole life. From the chosen SupportedTable it
 * also fixes the table name, the foreign-key column and a label used in audit messages, and the
 * query methods format these into their SQL. GetTagValues chooses where values come from: the
 * per-record table, the shared-snipe named table, or master schedule tags, depending on the
 * instance id. GetEditorTags merges the used values with available logo, ad hoc, blank custom and
 * group-defined tags. Add, Update and Delete change single rows and then write audit entries, and
 * Update uses the old values as a concurrency check; the connection is released only by disposing
 * the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using Flow.Data;
using MySql.Data.MySqlClient;
using Flow.Common;
using System.Text.RegularExpressions;
using System.Web;


namespace Flow.FlowCode.Tag
{
    /// <summary>
    /// Tag Value DAO
    /// </summary>
    [DataObject(true)]
    public class TagValueDAO : BaseDAO, IDisposable
    {
        /// <summary>
        /// These labels are assigned to TagEditorItem.TopGroup and GroupName. Editor items are
        /// grouped first under Used or Available, then under Logos, No Group, Make Your Own, Text
        /// or a real tag group name.
        /// </summary>
        public static readonly string LogoGroupName = "Logos";
        public static readonly string NoGroupName = "No Group";
        public static readonly string BuildaTagName = "Make Your Own";
        public static readonly string AvailableGroupName = "Available";
        public static readonly string UsedGroupName = "Used";
        public static readonly string DynamicTextName = "Text";

        /// <summary>
        /// Table that the record is stored in.
        /// </summary>
        public enum SupportedTable
        {
            /// <summary>
            /// Sidebars
            /// </summary>
            Program,
            /// <summary>
            /// List and Copy Banners
            /// </summary>
            Snipe,
            /// <summary>
            /// Media Bug, Factual Bug, and Animation Bugs
            /// </summary>
            Bug,
            /// <summary>
            /// Segment Headers
            /// </summary>
            Bumper,
            /// <summary>
            /// Coming up Next
            /// </summary>
            Next,
            /// <summary>
            /// Table or Type not supported.
            /// </summary>
            None,
            /// <summary>
            /// Shared Snipe
            /// </summary>
            SharedSnipe
        }

        /// <summary>
        /// Opened in the constructor and shared by every query, command and transaction on this
        /// instance. Set to null once disposed.
        /// </summary>
        private MySqlConnection _conn;
        private readonly TagValueDAO.SupportedTable fromTable;
        private readonly int associatedId;
        /// <summary>
        /// When nonzero, GetTagValues reads schedule or named-snipe values keyed by this id instead
        /// of the per-record table. GetAvailableResourceTags also binds it as the schedule id.
        /// </summary>
        private readonly int associatedInstanceId;
        /// <summary>
        /// Foreign-key column in tableName that holds associatedId; both are formatted straight
        /// into SQL text, so they come only from the constructor's switch.
        /// </summary>
        private readonly string colName = "";
        private readonly string tableName = "";
        /// <summary>
        /// The enum member's name, for example "Bug". Used as the module when a row has no tag
        /// group.
        /// </summary>
        private readonly string moduleName = "";
        /// <summary>
        /// Starts with a space, followed by the record kind and its name, for example " bug " plus
        /// the scene name. It is inserted into audit messages.
        /// </summary>
        private readonly string sourceText = "";

        /// <summary>
        /// Keeps Lower3rds for the None table. It decides the SharedSnipe branch in GetTagValues
        /// and the type passed to ScheduleTagDAO.
        /// </summary>
        private readonly TalmeviaType associatedResourceType = TalmeviaType.Lower3rds;


        /// <summary>
        /// The connection is opened before the switch so it is ready for every later query on this
        /// instance. Each case sets the table, column, resource type and audit label together. For
        /// example, Bug with recordId 7 gives bug_tag, resourceID, Bugs and " bug " followed by the
        /// scene of row 7.
        /// </summary>
        public TagValueDAO(TagValueDAO.SupportedTable table, int recordId, int instanceId = 0)
        {
            _conn = GetMySQLConnection();
            _conn.Open();
            fromTable = table;
            associatedId = recordId;
            moduleName = table.ToString();
            associatedInstanceId = instanceId;
            switch (fromTable)
            {
                case TagValueDAO.SupportedTable.Program:
                    colName = "programID";
                    tableName = "program_tag";
                    ProgramDAO dao = new ProgramDAO();
                    // A missing program falls back to a new Program, so construction does not fail
                    // when the id is not found.
                    Program prog = dao.GetProgram(associatedId) ?? new Program();
                    sourceText = " program " + prog.Name;
                    associatedResourceType = TalmeviaType.Programs;
                    break;
                case TagValueDAO.SupportedTable.Snipe:
                    colName = "resourceID";
                    tableName = "lower3rd_tag";
                    associatedResourceType = TalmeviaType.Lower3rds;
                    sourceText = " snipe " + GetResourceName(TalmeviaType.Lower3rds, associatedId);
                    break;
                case TagValueDAO.SupportedTable.SharedSnipe:
                    colName = "resourceID";
                    tableName = "snipe_tag";
                    associatedResourceType = TalmeviaType.SharedSnipe;
                    sourceText = " shared snipe " + GetResourceName(associatedResourceType, associatedId);
                    break;
                case TagValueDAO.SupportedTable.Bug:
                    colName = "resourceID";
                    tableName = "bug_tag";
                    associatedResourceType = TalmeviaType.Bugs;
                    sourceText = " bug " + GetResourceName(TalmeviaType.Bugs, associatedId);
                    break;
                case TagValueDAO.SupportedTable.Bumper:
                    colName = "resourceID";
                    tableName = "bumper_tag";
                    associatedResourceType = TalmeviaType.Bumpers;
                    sourceText = " bumper " + GetResourceName(TalmeviaType.Bumpers, associatedId);
                    break;
                case TagValueDAO.SupportedTable.Next:
                    colName = "resourceID";
                    tableName = "next_tag";
                    associatedResourceType = TalmeviaType.Nexts;
                    sourceText = " next " + GetResourceName(TalmeviaType.Nexts, associatedId);
                    break;
                // Covers None: the generic entity_tag table with the entityID column. sourceText
                // stays empty and associatedResourceType keeps its Lower3rds default.
                default:
                    colName = "entityID";
                    tableName = "entity_tag";
                    break;
            }
        }

        /// <summary>
        /// Maps a resource type to the table enum. Any type not listed, SharedSnipe included, maps
        /// to Snipe, so this method never returns SharedSnipe or None.
        /// </summary>
        public static TagValueDAO.SupportedTable GetTable(TalmeviaType resourceType)
        {
            switch (resourceType)
            {
                case TalmeviaType.Programs:
                    return TagValueDAO.SupportedTable.Program;
                case TalmeviaType.Bugs:
                    return TagValueDAO.SupportedTable.Bug;
                case TalmeviaType.Bumpers:
                    return TagValueDAO.SupportedTable.Bumper;
                case TalmeviaType.Nexts:
                    return TagValueDAO.SupportedTable.Next;
                default:
                    return TagValueDAO.SupportedTable.Snipe;
            }
        }

        private string GetResourceName(TalmeviaType resourceType, int resourceId)
        {
            // Reads the scene column of the resource row from the table ResourceDAO names for the
            // type. The id is formatted into the text, and a missing value comes back through
            // GetNullableValue with an empty-string default.
            string cmd = string.Format("SELECT `scene` FROM `{0}` WHERE `id`={1};", ResourceDAO.GetTableName(resourceType), resourceId);
            MySqlCommand mySqlCommand = new MySqlCommand(cmd);
            return Convert.ToString(GetNullableValue(RunScalarCommand(mySqlCommand), ""));
        }

        /// <summary>
        /// Utility function to determine if a tag value represents a boolean value which is true.
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>True if the value represents a boolean value which is true.</returns>
        public static bool IsTrue(string value)
        {
            // The "true" comparison ignores case, but "1" must match exactly. So "TRUE" and "1"
            // return true, while null, "yes", " true" and "01" return false.
            if (value == null) return false;
            return value.ToLower() == "true" || value == "1";
        }

        public List<TagValue> GetTagValues(bool useDisplayNames, bool loadTagDefintion = true)
        {
            //if there is a second ID combination let's fetch info based on that.
            if (associatedInstanceId == 0)
            {
                // An instance id of 0 means the values belong directly to associatedId in
                // tableName.
                return _GetTagValues(useDisplayNames, loadTagDefintion);
            }
            else
            {
                // A shared snipe with an instance id reads its named values. Every other type
                // reads the master schedule tags for that instance id.
                if(associatedResourceType == TalmeviaType.SharedSnipe)
                { 
                    return _GetNamedSnipeTagValues();
                }
                else
                {
                    return _GetScheduleTagValues();
                }
            }
        }

        /// <summary>
        /// Convert a schedule tag to a tag value.  Really simple, but we do values and schedule values a lot.
        /// </summary>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public static List<TagValue> GetTagValues(List<ScheduleTag> schedule)
        {
            // Copies each schedule row into a TagValue. Name is set to Key because a schedule row
            // carries no separate display name. The code fills item.Tag directly, so it relies on
            // a new TagValue already having a Tag object. A null list throws.
            List<TagValue> result = new List<TagValue>();
            foreach (ScheduleTag st in schedule)
            {
                TagValue item = new TagValue();
                item.Id = st.Id;
                item.Key = st.Tag.Key;
                item.Name = item.Key;
                item.Value = st.Value;
                item.DataType = st.Tag.DataType;
                item.Tag.Id = st.Tag.Id;
                item.Tag.Key = st.Tag.Key;
                item.Tag.DataType = st.Tag.DataType;
                result.Add(item);
            }
            return result;
        }
        /// <summary>
        /// The reverse direction: editor items become ScheduleTag rows stamped with scheduleId,
        /// with ModuleName stored as TagTable. A null list yields an empty list rather than
        /// throwing.
        /// </summary>
        public static List<ScheduleTag> GetScheduleTagValues(List<TagEditorItem> tagValues, int scheduleId)
        {
            List<ScheduleTag> result = new List<ScheduleTag>();
            if (tagValues != null)
            {
                foreach (TagEditorItem tv in tagValues)
                {
                    ScheduleTag item = new ScheduleTag();
                    item.ScheduleId = scheduleId;
                    item.Id = tv.Id;
                    item.Value = tv.Value;
                    item.TagTable = tv.ModuleName;
                    item.Tag.Id = tv.TagId;
                    item.Tag.Key = tv.Key;
                    item.Tag.DataType = tv.DataType;
                    result.Add(item);
                }
            }
            return result;
        }
        /// <summary>
        /// Every schedule tag becomes an included item under Used, in the Logos group if its type
        /// is the logo type and otherwise in Text. ModuleName is taken back from TagTable,
        /// mirroring GetScheduleTagValues.
        /// </summary>
        public static List<TagEditorItem> GetTagEditorValues(List<ScheduleTag> schedule)
        {
            List<TagEditorItem> result = new List<TagEditorItem>();
            foreach (ScheduleTag st in schedule)
            {
                TagEditorItem item = new TagEditorItem();
                item.Id = st.Id;
                item.TopGroup = UsedGroupName;
                item.GroupName = (st.Tag.DataType == TagDAO.DataTypeLogo) ? LogoGroupName : DynamicTextName;
                item.Name = st.Tag.Key;
                item.Key = item.Name;
                item.Value = st.Value;
                item.DataType = st.Tag.DataType;
                item.TagId = st.Tag.Id;
                item.ModuleName = st.TagTable;
                item.IsIncluded = true;
                result.Add(item);
            }
            return result;
        }
        private List<TagValue> _GetScheduleTagValues()
        {
            // The DAO is built for this instance's resource type, and rows are fetched by the
            // instance id, not by associatedId.
            ScheduleTagDAO schedDAO = new ScheduleTagDAO(associatedResourceType);
            List<ScheduleTag> schedule = schedDAO.GetMasterScheduleTags(associatedInstanceId);
            return GetTagValues(schedule);
        }

        /// <summary>
        /// Reads snipe_named_tag rows whose namedID is the instance id. RelatedRecordId is still
        /// set to associatedId. The key fills Name, Key and Tag.Key, and a NULL tagID becomes 0.
        /// </summary>
        private List<TagValue> _GetNamedSnipeTagValues()
        {
            string cmd = @"SELECT 
            r.`ID`,
            r.`key`,
            r.`value`,
            r.`type`,
            r.`tagID`
            FROM `snipe_named_tag` r   
            WHERE r.`namedID` = @recordId ;";
            List<TagValue> list = new List<TagValue>();

            try
            {
                using (MySqlCommand mySqlCommand = new MySqlCommand(cmd, this._conn))
                {
                    mySqlCommand.Parameters.AddWithValue("recordId", (object)this.associatedInstanceId);
                    // SequentialAccess requires columns to be read in increasing ordinal order, so
                    // the reads below must stay in the order 0 to 4.
                    using (MySqlDataReader mySqlDataReader = mySqlCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (mySqlDataReader.Read())
                        {
                            TagValue tagValue = new TagValue();
                            tagValue.Id = mySqlDataReader.GetInt32(0);
                            tagValue.RelatedRecordId = this.associatedId;
                            tagValue.Name = this.GetNullableString(mySqlDataReader, 1);
                            tagValue.Key = tagValue.Name;
                            tagValue.Value = this.GetNullableString(mySqlDataReader, 2);
                            tagValue.DataType = this.GetNullableString(mySqlDataReader, 3);
                            tagValue.Tag.Id = this.GetNullableInt(mySqlDataReader, 4, 0);
                            tagValue.Tag.Key = tagValue.Key;
                            tagValue.Tag.DataType = tagValue.DataType;
                            list.Add(tagValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the HTML-encoded SQL and then rethrown unchanged to the
                // caller.
                this.ReportError(ex, HttpUtility.HtmlEncode(cmd));
                throw;
            }

            return list;
        }

        private List<TagValue> _GetTagValues(bool useDisplayNames, bool loadTagDefintion)
        {
            // The placeholders are: {0} colName, {1} tableName, and {2} a key expression that ends
            // with its own comma. The left joins keep ad hoc rows that have no tag definition. The
            // type column prefers the definition's type over the row's.
            string cmd = @"SELECT 
            r.`ID`,
            {2}
            r.`key`,
            r.`value`,
            IFNULL(k.`type`, r.`type`) `type`,
            r.`tagID`,
            r.`datafeedChar`,
            r.`lastModified`,
            g.`module`
            FROM `{1}` r 
                LEFT OUTER JOIN tag_group_key k ON r.`tagID` = k.`ID`
                LEFT OUTER JOIN tag_group g ON k.`groupID` = g.`ID`   
            WHERE r.`{0}` = @recordId ;";
            // With display names the order is: displayName, then the row key, then the definition
            // name. Otherwise it is the row key, then the definition name. For example, a NULL
            // displayName and row key "Score" give "Score" either way.
            string displayFieldCmd = useDisplayNames ? "IFNULL(IFNULL(k.`displayName`, r.`key`), k.`name`) AS `key`," : "IFNULL(r.`key`, k.`name`) AS `key`,";
            cmd = string.Format(cmd, colName, tableName, displayFieldCmd);
            List<TagValue> result = new List<TagValue>();
            try
            {
                using (MySqlCommand command = new MySqlCommand(cmd, this._conn))
                {
                    command.Parameters.AddWithValue("recordId", (object)this.associatedId);
                    using (MySqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (reader.Read())
                        {
                            TagValue item = new TagValue();
                            item.Id = reader.GetInt32(0);
                            item.RelatedRecordId = this.associatedId;
                            // Column 1 is the computed display key and goes to Name; column 2 is
                            // the raw row key and goes to Key.
                            item.Name = this.GetNullableString(reader, 1);
                            item.Key = this.GetNullableString(reader, 2);
                            item.Value = this.GetNullableString(reader, 3);
                            item.DataType = this.GetNullableString(reader, 4);
                            item.Tag.Id = this.GetNullableInt(reader, 5, 0);
                            // A row counts as coming from a data feed when datafeedChar holds any
                            // non-whitespace character.
                            item.FromDatafeed = !string.IsNullOrWhiteSpace(this.GetNullableString(reader, 6));
                            item.ModifiedDate = new DateTime?(reader.GetDateTime(7));
                            // When no tag group is joined, the module falls back to moduleName,
                            // for example "Snipe".
                            item.Tag.Group.Module = this.GetNullableString(reader, 8, this.moduleName);
                            result.Add(item);
                        }
                    }
                    // This runs after the reader has closed, because a MySQL connection allows
                    // only one open reader. The command is cleared, configured once with id 0 and
                    // prepared, then reconfigured for each item with a tag id. Items with Tag.Id 0
                    // keep the partial Tag built above. For the others, the whole Tag is replaced,
                    // including the module set from column 8.
                    if (loadTagDefintion && result.Count > 0)
                    {
                        TagDAO tagDAO = new TagDAO();
                        command.Parameters.Clear();
                        tagDAO.ConfigGetTagCmd(command, 0);
                        command.Prepare();
                        foreach (TagValue item in result)
                        {
                            if (item.Tag.Id > 0)
                            {
                                tagDAO.ConfigGetTagCmd(command, item.Tag.Id);
                                //comand object is supplied for batch execution.  It's much faster.
                                item.Tag = tagDAO.GetTag(item.Tag.Id, command);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(cmd));
                throw;
            }
            return result;
        }

        public List<Tag> GetAvailableAdhocTags()
        {
            // Offers ad hoc keys (rows with no tagID) used by other records. A key is dropped when
            // this record already has it with a non-logo type. For example, if this record has
            // "Score" as text, "Score" is not offered; if it has "Score" only as a logo, "Score"
            // is still offered.
            string cmd = @" SELECT DISTINCT r.`key`, r.`type` FROM `{1}` r WHERE r.`tagID` IS NULL AND r.`{0}` != @recordId AND NOT EXISTS (SELECT 1 FROM `{1}` x WHERE x.`key` = r.`key` AND x.`type` != @logoType  AND x.`{0}` = @recordId);";
            cmd = string.Format(cmd, colName, tableName);
            List<Tag> result = new List<Tag>();

            try
            {
                using (MySqlCommand mySqlCommand = new MySqlCommand(cmd, this._conn))
                {
                    mySqlCommand.Parameters.AddWithValue("recordId", (object)this.associatedId);
                    mySqlCommand.Parameters.AddWithValue("logoType", (object)TagDAO.DataTypeLogo);
                    using (MySqlDataReader mySqlDataReader = mySqlCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (mySqlDataReader.Read())
                        {
                            Tag tag = new Tag();
                            tag.Key = this.GetNullableString(mySqlDataReader, 0);
                            tag.Name = tag.Key;
                            tag.DataType = this.GetNullableString(mySqlDataReader, 1);
                            // Ad hoc rows have no group, so the module is this instance's
                            // moduleName.
                            tag.Group.Module = moduleName;
                            result.Add(tag);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(cmd));
                throw;
            }

            return result;
        }

        public List<Tag> GetAvailableResourceTags()
        {
            // Reads this record's rows from tableName, ordered by the order column and then ID. It
            // excludes any row whose ID already appears as a tagID in master_schedule_tag for the
            // instance id, so only tags not yet on that schedule are returned.
            string cmd = @" SELECT DISTINCT r.`ID`, r.`key`, r.`type` FROM `{1}` r WHERE r.`{0}` = @recordId AND NOT EXISTS (SELECT 1 FROM `master_schedule_tag` x WHERE x.`tagID` = r.`ID` AND x.`scheduleID` = @scheduleId) ORDER BY r.`order`, r.`ID`;";
            cmd = string.Format(cmd, colName, tableName);
            List<Tag> result = new List<Tag>();

            try
            {
                using (MySqlCommand mySqlCommand = new MySqlCommand(cmd, this._conn))
                {
                    mySqlCommand.Parameters.AddWithValue("recordId", (object)this.associatedId);
                    mySqlCommand.Parameters.AddWithValue("scheduleId", (object)this.associatedInstanceId);
                    using (MySqlDataReader mySqlDataReader = mySqlCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (mySqlDataReader.Read())
                        {
                            Tag tag = new Tag();
                            tag.Id = mySqlDataReader.GetInt32(0);
                            // GetString is used here rather than GetNullableString, so key and
                            // type are expected to be non-NULL in this table.
                            tag.Key = mySqlDataReader.GetString(1);
                            tag.Name = tag.Key;
                            tag.DataType = mySqlDataReader.GetString(2);
                            tag.Group.Module = moduleName;
                            result.Add(tag);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(cmd));
                throw;
            }

            return result;
        }

        public List<TagEditorItem> GetAvailableGroupTags(bool useDisplayNames, int hubId, string module, string topic)
        {
            // The placeholders are: {0} hub clause, {1} extra filters, {2} name column, {3}
            // tableName, {4} colName. The NOT EXISTS inside the join condition drops group keys
            // that this record already uses.
            string sqlStr = "SELECT g.`ID`, g.`name`, k.`ID`, k.`type`, k.`{2}`, k.`name`, g.`module`  " +
                   "FROM tag_group g " +
                   "JOIN tag_group_key k ON g.`ID` = k.`groupId` AND " +
                   "NOT EXISTS(SELECT 1 FROM `{3}` x WHERE x.`{4}` = @recId AND k.`ID` = x.`tagID`) " +
                   " LEFT OUTER JOIN sr_users_hub h ON g.`hubID` = h.`ID` " +
                   "{0} {1}";
            // The extra filters are appended as " AND ...", so they rely on the hub clause opening
            // the WHERE. For all hubs the hub clause is cleared and "WHERE true" takes its place.
            // For example, all hubs with module "News" gives "WHERE true  AND g.`module` =
            // @module".
            string hubClause = GetHubClause(sWHERE, "g", hubId);
            string additionalWhere = "";
            // Selects displayName or name from tag_group_key as column 4.
            string displayField = useDisplayNames ? "displayName" : "name";
            if (hubId == Flow.Data.HubDAO.AllHubsId)
            {
                hubClause = "";
                additionalWhere = "WHERE true ";
            }
            if (!string.IsNullOrEmpty(module))
            {
                additionalWhere += " AND g.`module` = @module ";
            }
            if (!string.IsNullOrEmpty(topic))
            {
                additionalWhere += " AND g.`topic` = @topic ";
            }
            string cmd = string.Format(sqlStr, hubClause, additionalWhere, displayField, tableName, colName);
            List<TagEditorItem> result = new List<TagEditorItem>();

            try
            {
                using (MySqlCommand mySqlCommand = new MySqlCommand(cmd, this._conn))
                {
                    // Each optional parameter is bound only when its clause was added above, so
                    // parameters and placeholders stay paired.
                    if (!string.IsNullOrEmpty(module))
                        mySqlCommand.Parameters.AddWithValue("module", (object)module);
                    if (!string.IsNullOrEmpty(topic))
                        mySqlCommand.Parameters.AddWithValue("topic", (object)topic);
                    mySqlCommand.Parameters.AddWithValue("recId", (object)this.associatedId);
                    using (MySqlDataReader mySqlDataReader = mySqlCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (mySqlDataReader.Read())
                        {
                            TagEditorItem tagEditorItem = new TagEditorItem();
                            tagEditorItem.TopGroup = AvailableGroupName;
                            // Column 0, the group ID, is skipped, which SequentialAccess allows as
                            // long as the reads go forward. Column 4 (display name or name) fills
                            // Name and column 5 (name) fills Key.
                            tagEditorItem.GroupName = mySqlDataReader.GetString(1);
                            tagEditorItem.TagId = mySqlDataReader.GetInt32(2);
                            tagEditorItem.DataType = mySqlDataReader.GetString(3);
                            tagEditorItem.Name = this.GetNullableString(mySqlDataReader, 4);
                            tagEditorItem.Key = this.GetNullableString(mySqlDataReader, 5);
                            tagEditorItem.ModuleName = this.GetNullableString(mySqlDataReader, 6);
                            result.Add(tagEditorItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(sqlStr));
                throw;
            }

            return result;
        }

        public IEnumerable<string> GetAvailableLogoTags()
        {
            // Offers every distinct logo_media tag name that this record does not already hold as
            // a logo-typed row.
            string cmd = @" SELECT DISTINCT lm.tagName FROM `logo_media` lm WHERE  NOT EXISTS (SELECT 1 FROM `{1}` x WHERE x.`key` = lm.`tagName` and x.`type` = @logoType AND x.`{0}` = @recordId);";
            cmd = string.Format(cmd, colName, tableName);
            List<string> result = new List<string>();

            try
            {
                using (MySqlCommand mySqlCommand = new MySqlCommand(cmd, _conn))
                {
                    mySqlCommand.Parameters.AddWithValue("recordId", associatedId);
                    mySqlCommand.Parameters.AddWithValue("logoType", TagDAO.DataTypeLogo);
                    using (MySqlDataReader mySqlReader = mySqlCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (mySqlReader.Read())
                        {
                            result.Add(mySqlReader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex, HttpUtility.HtmlEncode(cmd));
                throw;
            }
            return result;
        }

        /// <summary>
        /// Builds the editor list in a fixed order: used values, available logos, then (only when
        /// enableAdhoc is set) ad hoc keys and ten blank custom rows, and finally the group tags
        /// filtered by hub, module and topic.
        /// </summary>
        public List<TagEditorItem> GetEditorTags(bool useDisplayNames, int hubId, string moduleFilter = "", string topicFilter = "", bool enableAdhoc = false)
        {
            List<TagEditorItem> result = new List<TagEditorItem>();
            
            TagEditorItem item = null;

            //used
            foreach (TagValue tv in GetTagValues(useDisplayNames, true))
            {
                item = new TagEditorItem();
                item.Id = tv.Id;
                item.TopGroup = UsedGroupName;
                // An item with a tag definition takes its group's name, and one without goes to No
                // Group. Logo-typed values are moved to Logos whatever their definition.
                item.GroupName = (tv.Tag.Id > 0) ? tv.Tag.Group.Name : NoGroupName;
                if (tv.DataType == TagDAO.DataTypeLogo)
                    item.GroupName = LogoGroupName;
                item.Name = tv.Name;
                item.Key = tv.Key;
                item.Value = tv.Value;
                item.DataType = tv.DataType;
                item.TagId = tv.Tag.Id;
                item.ModuleName = tv.Tag.Group.Module;
                item.IsIncluded = true;
                result.Add(item);
            }
            // Available logos carry no Id, TagId or Value and are not marked as included; only
            // their name and logo type are set.
            foreach (string logoTag in GetAvailableLogoTags())
            {
                item = new TagEditorItem();
                item.TopGroup = AvailableGroupName;
                item.GroupName = LogoGroupName;
                item.Name = logoTag;
                item.Key = logoTag;
                item.DataType = TagDAO.DataTypeLogo;
                item.ModuleName = moduleName;
                result.Add(item);
            }
            //custom
            if (enableAdhoc)
            {
                foreach (Tag tag in GetAvailableAdhocTags())
                {
                    item = new TagEditorItem();
                    item.TopGroup = AvailableGroupName;
                    item.GroupName = NoGroupName;
                    item.Name = tag.Name;
                    item.Key = tag.Key;
                    item.DataType = tag.DataType;
                    item.ModuleName = tag.Group.Module;
                    result.Add(item);
                }
                // Adds ten blank Make Your Own rows of text type with editable key and type, so up
                // to ten new fields can be defined in one edit.
                for (int i = 1; i <= 10; i++)
                {
                    item = new TagEditorItem();
                    item.TopGroup = AvailableGroupName;
                    item.GroupName = BuildaTagName;
                    item.DataType = TagDAO.DataTypeText;
                    item.IsDataTypeEditable = true;
                    item.IsKeyEditable = true;
                    item.ModuleName = "Custom";
                    result.Add(item);
                }
            }
            //available fields
            result.AddRange(GetAvailableGroupTags(useDisplayNames, hubId, moduleFilter, topicFilter));
            return result;
        }
        /// <summary>
        /// Lists only the resource tags not yet on the instance's schedule, labelled Used with the
        /// Logos or Text group by data type. Its module comes from GetAvailableResourceTags, which
        /// sets moduleName.
        /// </summary>
        public List<TagEditorItem> GetEditorResourceTags(bool useDisplayNames, int hubId,string moduleFilter = "", string topicFilter = "", bool enableAdhoc = false)
        {
            List<TagEditorItem> result = new List<TagEditorItem>();

            TagEditorItem item = null;

            //used
            foreach (Tag tv in GetAvailableResourceTags())
            {
                item = new TagEditorItem();
                item.TagId = tv.Id;
                item.TopGroup = UsedGroupName;
                item.GroupName = (tv.DataType == TagDAO.DataTypeLogo) ? LogoGroupName : DynamicTextName;
                item.Name = tv.Name;
                item.Key = tv.Key;
                item.DataType = tv.DataType;
                item.ModuleName = tv.Group.Module;
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// A null or empty list does nothing. Each item is added on its own, and a failure does not
        /// stop the rest. All messages are joined with spaces and thrown as one Exception at the
        /// end, and inserts that already succeeded stay saved.
        /// </summary>
        public void AddList(List<TagEditorItem> newItems)
        {
            if (newItems == null || newItems.Count == 0)
                return;

            string error = "";
            try
            {
                foreach (TagEditorItem item in newItems)
                {
                    try { Add(item); }
                    catch (Exception ex) { error += ex.Message + " "; }
                }
            }
            catch (Exception ex)
            {
                error += ex.Message + " ";
            }
            if (!String.IsNullOrEmpty(error))
                throw new Exception(error);
        }

        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public int Add(TagEditorItem t)
        {
            int id = 0;
            int result = 0;
            string cmd = @"INSERT INTO `{0}` (`{1}`, `tagID`, `key`, `value`, `type`) VALUES (@recordId, @tagID, @key, @value, @type);";

            // Blank or whitespace keys and types are rejected before any database work.
            if (string.IsNullOrWhiteSpace(t.Key))
                throw new RecordedException("The key cannot be blank.");

            if (string.IsNullOrWhiteSpace(t.DataType))
                throw new RecordedException("The type cannot be blank.");

            try
            {
                // The insert and reading its new id through GetAssignedId both happen inside the
                // transaction, before the commit.
                using (MySqlTransaction trans = _conn.BeginTransaction())
                {
                    using (MySqlCommand mySqlCommand = new MySqlCommand(string.Format(cmd, tableName, colName), _conn))
                    {
                        // cmd is replaced by the formatted text, so an error report shows the real
                        // table and column names.
                        cmd = mySqlCommand.CommandText;
                        mySqlCommand.Parameters.AddWithValue("key", t.Key);
                        mySqlCommand.Parameters.AddWithValue("recordId", associatedId);
                        SetNullableParameter(mySqlCommand, "tagID", t.TagId, 0);
                        SetNullableParameter(mySqlCommand, "value", t.Value, "");
                        mySqlCommand.Parameters.AddWithValue("type", t.DataType);
                        mySqlCommand.ExecuteNonQuery();
                        id = GetAssignedId(mySqlCommand);
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with the SQL and replaced by a generic RecordedException.
                // The original exception is not passed to the caller.
                ReportError(ex, HttpUtility.HtmlEncode(cmd));
                throw new RecordedException(string.Format("Failed adding the dynamic field value."));
            }
            if (result != 0) //0 normally
                throw new RecordedException("The key is in use. Please change and try again.");
            // The audit entry is written after the commit and outside the try, so an audit failure
            // surfaces even though the row was saved.
            AddAuditItem(GetUserId(), AuditHelper.AuditType.INS,
                string.Format("added the {0} dynamic field with value {1} in the {2}.", ApplyBold(t.Key), ApplyBold(t.Value), ApplyBold(sourceText)));
            return id;
        }

        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public void Update(TagEditorItem t, TagEditorItem original_t)
        {
            TagEditorItem old = original_t;
            string cmd = string.Format("UPDATE `{0}` SET ", tableName);
            StringBuilder setColumns = new StringBuilder(5);
            StringBuilder whereColumns = new StringBuilder(" WHERE `ID`=@id ", 5);

            using (MySqlCommand command = new MySqlCommand())
            {
                if (string.IsNullOrWhiteSpace(t.DataType))
                    throw new RecordedException("The field type cannot be blank.");
                if (string.IsNullOrWhiteSpace(t.Key))
                    throw new RecordedException("The automation name cannot be blank.");

                // IFNULL on both sides makes a stored NULL and an original empty string compare as
                // equal.
                if (t.Value != old.Value)
                {
                    setColumns.Append("`value`=@new_value,");
                    whereColumns.Append(" AND IFNULL(`value`,'')=IFNULL(@old_value,'')");
                    command.Parameters.AddWithValue("new_value", t.Value);
                    command.Parameters.AddWithValue("old_value", old.Value);
                }
                if (t.DataType != old.DataType)
                {
                    setColumns.Append("`type`=@new_type,");
                    whereColumns.Append(" AND `type`=@old_type");
                    command.Parameters.AddWithValue("new_type", t.DataType);
                    command.Parameters.AddWithValue("old_type", old.DataType);
                }
                // No parameters means neither value nor type differs. The method then returns
                // without touching the database or writing an audit.
                if (command.Parameters.Count == 0)
                    return;
                // The id is added after the count check so that the check reflects only changed
                // columns.
                command.Parameters.AddWithValue("@id", t.Id);
                cmd = cmd + setColumns.ToString().TrimEnd(',') + whereColumns.ToString();
                command.CommandText = cmd;
                try
                {
                    command.Connection = _conn;
                    int resultCode = command.ExecuteNonQuery();
                    // Exactly one affected row is success. Zero means the row was changed or
                    // deleted since it was read, and any other count raises a generic error.
                    switch (resultCode)
                    {
                        case 1:
                            break;
                        //good. proceed.
                        default:
                            throw new Exception(
                                string.Format("Failed updating the dynamic field record for {0} (id={1}).", t.Key, t.Id));
                        case 0:
                            throw new RecordModifiedException(string.Format(
                                "The data in the {0} dynamic field record has changed since you retrieved it so your changes were not applied. Please review and try again if necessary.",
                                t.Key));
                    }
                }
                catch (WarningException wx)
                {
                    // A WarningException is recorded as an error audit entry. A
                    // RecordModifiedException passes through without logging, and anything else is
                    // logged with the SQL before rethrowing.
                    AddAuditItem(GetUserId(), AuditHelper.AuditType.ERR, wx.Message);
                    throw;
                }
                catch (RecordModifiedException)
                {
                    throw;
                }
                catch (Exception x)
                {
                    ReportError(x, HttpUtility.HtmlEncode(cmd));
                    throw;
                }
                finally
                {
                    command.Dispose();
                }
            }

            try
            {
                // Writes one audit entry per changed column, only after the update succeeded. A
                // failure here is reported and wrapped, even though the data change has already
                // been saved.
                if (t.Value != old.Value)
                    AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD,
                        string.Format("changed the value for the {0} dynamic field from {1} to {2} in {3}.",
                            ApplyBold(t.Key), ApplyBold(old.Value), ApplyBold(t.Value), ApplyBold(sourceText)));
                if (t.DataType != old.DataType)
                    AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD,
                        string.Format("changed the type for the {0} dynamic field from {1} to {2} in {3}.",
                            ApplyBold(t.Key), ApplyBold(old.DataType), ApplyBold(t.DataType), ApplyBold(sourceText)));
            }
            catch (Exception x)
            {
                ReportError(x,
                    string.Format("Error encountered while saving audit records for changes to dynamic field {0} in {1}.",
                        t.Key, sourceText));
                throw new Exception("Audit records for this change were not all generated.", x);
            }
        }

        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public void Delete(TagEditorItem t)
        {
            string cmd = string.Format("DELETE FROM `{0}` WHERE `ID` = @id", tableName);

            try
            {
                using (MySqlTransaction trans = _conn.BeginTransaction())
                {
                    using (MySqlCommand mySqlCommand = new MySqlCommand(cmd, _conn))
                    {
                        mySqlCommand.Parameters.AddWithValue("id", t.Id);
                        mySqlCommand.ExecuteNonQuery();
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(cmd));
                throw new RecordedException(string.Format("Failed deleting the dynamic field value."));
            }
            AddAuditItem(GetUserId(), AuditHelper.AuditType.DEL,
                string.Format("deleted the {0} dynamic field in the {1}.", ApplyBold(t.Key), ApplyBold(sourceText)));
        }

        /// <summary>
        /// Managed cleanup runs only when disposing is true. The finalizer passes false, so it
        /// never touches the connection. The null check makes a repeated Dispose harmless.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleanup on Dispose
                if(_conn != null)
                {
                    _conn.Dispose();
                    _conn = null;
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Once the connection is released explicitly, the finalizer has nothing left to do, so
            // finalization is suppressed.
            GC.SuppressFinalize(this);
        }
        ~TagValueDAO()
        {
            // Called only by the garbage collector; it passes false and so leaves the connection
            // object alone.
            Dispose(false);
        }


    }
}
