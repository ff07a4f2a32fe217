/*
 * Holds the dynamic field data types and reads the two preferences that switch the feature and its
 * labels. It also loads and saves `tag_group_key` rows joined to their group, both for data-bound
 * pages and for a caller-supplied command. Add and Update both go through Save, which validates
 * the field, checks that its name is unique in the group and writes the row. An audit entry is
 * recorded only after Save returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Web;
using Flow.Common;
using Flow.Data;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode.Tag
{
    /// <summary>
    /// Dynamic field definitions (`tag_group_key`) of the tag groups.
    /// </summary>
    [DataObject]
    public class TagDAO : BaseDAO
    {
        /// <summary>
        /// These lowercase values are what is stored, because Save lowercases the type.
        /// </summary>
        public const string DataTypeBoolean = "boolean";
        public const string DataTypeLogo = "logo";
        public const string DataTypeNumber = "number";
        public const string DataTypeText = "text";

        /// <summary>
        /// The Talmevia preference DynamicFieldsEnabled.
        /// </summary>
        public static bool Enabled
        {
            get { return TalmeviaPreferencesStatic.PreferenceBool("DynamicFieldsEnabled"); }
        }

        /// <summary>
        /// The Talmevia preference DynamicFieldsUseDisplayNames: show display names instead of
        /// automation names.
        /// </summary>
        public static bool UseDisplayNames
        {
            get { return TalmeviaPreferencesStatic.PreferenceBool("DynamicFieldsUseDisplayNames"); }
        }

        /// <summary>
        /// The label shown for a data type; an unknown type is shown as it is.
        /// </summary>
        public static string TranslateDataType(string dataType)
        {
            // Matching is case-sensitive. "Text" comes back unchanged, and null falls to the
            // default and returns null.
            switch (dataType)
            {
                case DataTypeBoolean: return "Yes/No";
                case DataTypeLogo: return "Logo";
                case DataTypeNumber: return "Number";
                case DataTypeText: return "Text";
                default: return dataType;
            }
        }

        /// <summary>
        /// The data types for a drop-down list (flow_tagGroupManagement's DataTypeDataSource): text and value.
        /// </summary>
        public DataTable GetDataTypeList()
        {
            DataTable table = new DataTable();
            table.Columns.Add("text");
            table.Columns.Add("value");
            // This array fixes the drop-down order: text, number, boolean, logo.
            foreach (string t in new[] { DataTypeText, DataTypeNumber, DataTypeBoolean, DataTypeLogo })
                table.Rows.Add(TranslateDataType(t), t);
            return table;
        }

        /// <summary>
        /// The trailing space lets a WHERE clause be appended. The column order is the one ReadTag
        /// reads.
        /// </summary>
        private const string GetTagSql = "SELECT k.`ID`, k.`name`, k.`displayName`, k.`type`, g.`ID`, g.`name`, g.`module`, g.`topic`, g.`code` FROM `tag_group_key` k JOIN `tag_group` g ON k.`groupID` = g.`ID` ";
        private const string GetTagByIdSql = GetTagSql + "WHERE k.`ID` = @tagId;";
        /// <summary>
        /// The comparison ignores case and skips the field's own row, so saving an unrenamed field
        /// does not collide with itself.
        /// </summary>
        private const string CheckKeySql = "SELECT COUNT(*) FROM `tag_group_key` WHERE `groupID`=@groupId AND LOWER(`name`)=LOWER(@key) AND `ID`<>@id;";
        private const string CreateSql = "INSERT INTO `tag_group_key` (`groupID`, `name`, `displayName`, `type`) VALUES (@groupId, @key, @name, @type);";
        private const string UpdateSql = "UPDATE `tag_group_key` SET `name`=@key, `displayName`=@name, `type`=@type WHERE `ID`=@id;";

        /// <summary>
        /// Configures cmd for GetTag(tagId, cmd); on a configured command only the id is rebound.
        /// </summary>
        public void ConfigGetTagCmd(MySqlCommand cmd, int tagId)
        {
            // Rebinding an existing parameter lets one command fetch many ids in turn.
            if (cmd.Parameters.Contains("tagId"))
                cmd.Parameters["tagId"].Value = tagId;
            else
                cmd.Parameters.AddWithValue("tagId", tagId);
            if (cmd.CommandText != GetTagByIdSql)
                cmd.CommandText = GetTagByIdSql;
        }

        /// <summary>
        /// Runs a command set up by ConfigGetTagCmd. Returns null when no field has the id.
        /// </summary>
        public Tag GetTag(int tagId, MySqlCommand cmd)
        {
            ConfigGetTagCmd(cmd, tagId);
            // The command's connection must already be open, since nothing here opens it. Only the
            // first row is read.
            using (MySqlDataReader r = cmd.ExecuteReader())
            {
                return r.Read() ? ReadTag(r) : null;
            }
        }

        private Tag ReadTag(MySqlDataReader r)
        {
            var t = new Tag();
            t.Id = r.GetInt32(0);
            t.Key = r.GetString(1);
            t.Name = GetNullableString(r, 2, t.Key);
            t.DataType = r.GetString(3);
            t.Group.Id = r.GetInt32(4);
            t.Group.Name = r.GetString(5);
            t.Group.Module = GetNullableString(r, 6);
            t.Group.Topic = GetNullableString(r, 7);
            t.Group.Code = GetNullableString(r, 8);
            return t;
        }

        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public List<Tag> GetTagList(int groupId)
        {
            var list = new List<Tag>();
            // Fields come back sorted by automation name.
            string sql = GetTagSql + "WHERE k.`groupID` = @groupId ORDER BY k.`name`;";
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("groupId", groupId);
                    conn.Open();
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                            list.Add(ReadTag(r));
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw;
            }
            return list;
        }

        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public int Add(Tag t)
        {
            // Save throws before any audit entry is written, so only successful adds are audited.
            // The id comes from Save.
            Save(t, CreateSql);
            AddAuditItem(GetUserId(), AuditHelper.AuditType.INS, string.Format("added the {0} dynamic field to the {1} group.", ApplyBold(t.Key), ApplyBold(t.Group.Name)));
            return t.Id;
        }

        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public void Update(Tag t, Tag original_t)
        {
            Save(t, UpdateSql);
            // original_t supplies the old key, name and type for the audit text, and t supplies
            // the new ones.
            AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, string.Format("updated the {0} dynamic field ({1}, {2}) to {3} ({4}, {5}) in the {6} group.",
                ApplyBold(original_t.Key), original_t.Name, original_t.DataType, ApplyBold(t.Key), t.Name, t.DataType, ApplyBold(t.Group.Name)));
        }

        /// <summary>
        /// The automation name (Key) must be set and unique within the group.
        /// </summary>
        private void Save(Tag t, string sql)
        {
            // Both checks run before any database call.
            if (string.IsNullOrWhiteSpace(t.Key))
                throw new RecordedException("The automation name cannot be blank.");
            if (string.IsNullOrWhiteSpace(t.DataType))
                throw new RecordedException("The field type cannot be blank.");
            // cnt is tested after the using block. That way the "in use" error is thrown outside
            // the catch and is not replaced by the generic failure message.
            int cnt;
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                using (MySqlCommand cmd = new MySqlCommand(CheckKeySql, conn))
                {
                    cmd.Parameters.AddWithValue("id", t.Id);
                    cmd.Parameters.AddWithValue("groupId", t.Group.Id);
                    cmd.Parameters.AddWithValue("key", t.Key);
                    conn.Open();
                    cnt = Convert.ToInt32(cmd.ExecuteScalar());
                    if (cnt == 0)
                    {
                        // The command is reused with its id, groupId and key parameters still
                        // bound. Each statement uses only the ones it names.
                        cmd.CommandText = sql;
                        SetNullableParameter(cmd, "name", t.Name ?? "", "");
                        // Lowercasing makes "Text" match the DataTypeText constant.
                        cmd.Parameters.AddWithValue("type", t.DataType.ToLower());
                        cmd.ExecuteNonQuery();
                        // Only a new field takes the generated id, and an existing one keeps its
                        // own.
                        if (t.IsNew)
                            t.Id = GetAssignedId(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                // Any database error reaches the caller as this message with the field key, and
                // the details go only to ReportError.
                throw new RecordedException(string.Format("Failed saving the dynamic field {0}.", t.Key));
            }
            if (cnt != 0)
                throw new RecordedException("The automation name is in use. Please change and try again.");
        }
    }
}
