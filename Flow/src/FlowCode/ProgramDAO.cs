/*
 * Reads, adds, updates and removes rows of the program table for data-bound pages. Every read goes
 * through ReadPrograms, which maps rows by ordinal and disposes the command it is given.
 * AddProgram and UpdateProgram share SetParameters, so both write the same columns with the same
 * null handling. Each write first checks the name. A database error is reported with the
 * HTML-encoded SQL and rethrown as a RecordedException, and the audit entry is added only after
 * the statement has succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using Flow.Common;
using Flow.Data;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode
{
    /// <summary>
    /// Data access for the `program` table.
    /// </summary>
    [DataObject]
    public class ProgramDAO : BaseDAO
    {
        /// <summary>
        /// The column order fixes the ordinals ReadPrograms reads: 0 id, 1 name, 2 duration, 3
        /// rating, 4 shortName, 5 line1, 6 line2, 7 hashtag.
        /// </summary>
        private const string SelectSql = "SELECT `id`, `name`, `duration`, `rating`, `shortName`, `line1`, `line2`, `hashtag` FROM `program`";
        private const string CreateSql = "INSERT INTO `program` (`name`, `duration`, `rating`, `shortName`, `line1`, `line2`, `hashtag`) VALUES (@name, @duration, @rating, @shortName, @line1, @line2, @hashtag);";
        private const string UpdateSql = "UPDATE `program` SET `name`=@name, `duration`=@duration, `rating`=@rating, `shortName`=@shortName, `line1`=@line1, `line2`=@line2, `hashtag`=@hashtag WHERE `id`=@id;";
        private const string DeleteSql = "DELETE FROM `program` WHERE `id`=@id; DELETE FROM `program_tag` WHERE `programID`=@id;";

        /// <summary>
        /// Minutes offered for a new program: the Talmevia preference DefaultProgramDuration.
        /// </summary>
        public static int DefaultDuration
        {
            // The preference is read on every access; nothing here caches it.
            get { return TalmeviaPreferencesStatic.PreferenceInt("DefaultProgramDuration"); }
        }

        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public List<Program> GetProgramList()
        {
            return ReadPrograms(new MySqlCommand(SelectSql + " ORDER BY `name`;"));
        }

        /// <summary>
        /// The programs by name, with a blank first item (id 0) when addBlankItem is true.
        /// </summary>
        public List<Program> GetProgramDropList(bool addBlankItem)
        {
            List<Program> list = GetProgramList();
            if (addBlankItem)
                list.Insert(0, new Program());
            return list;
        }

        /// <summary>
        /// Returns null when no program has the id.
        /// </summary>
        public Program GetProgram(int id)
        {
            var cmd = new MySqlCommand(SelectSql + " WHERE `id`=@id;");
            cmd.Parameters.AddWithValue("id", id);
            List<Program> list = ReadPrograms(cmd);
            return list.Count > 0 ? list[0] : null;
        }

        private List<Program> ReadPrograms(MySqlCommand cmd)
        {
            var list = new List<Program>();
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    // As with every read here, the command comes without a connection and is
                    // disposed in the finally block, so each call needs a freshly built command.
                    cmd.Connection = conn;
                    conn.Open();
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Only name is read directly. The other columns go through the
                            // nullable helpers, and duration is given 0 as its extra argument, the
                            // same 0 that SetParameters passes when writing.
                            list.Add(new Program
                            {
                                Id = r.GetInt32(0),
                                Name = r.GetString(1),
                                Duration = GetNullableInt(r, 2, 0),
                                Rating = GetNullableString(r, 3),
                                ShortName = GetNullableString(r, 4),
                                NameLine1 = GetNullableString(r, 5),
                                NameLine2 = GetNullableString(r, 6),
                                Hashtag = GetNullableString(r, 7)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(cmd.CommandText));
                // The original exception goes only to ReportError; callers see only this generic
                // message.
                throw new RecordedException("An error occurred while retrieving the programs. Details will be added to the error report.");
            }
            finally
            {
                cmd.Dispose();
            }
            return list;
        }

        /// <summary>
        /// Adds every parameter that CreateSql and UpdateSql use except id, which UpdateProgram
        /// adds itself. Null strings become "", so null and empty reach SetNullableParameter as the
        /// same value it is compared against.
        /// </summary>
        private void SetParameters(MySqlCommand cmd, Program p)
        {
            cmd.Parameters.AddWithValue("name", p.Name);
            SetNullableParameter(cmd, "duration", p.Duration, 0);
            SetNullableParameter(cmd, "rating", p.Rating ?? "", "");
            SetNullableParameter(cmd, "shortName", p.ShortName ?? "", "");
            SetNullableParameter(cmd, "line1", p.NameLine1 ?? "", "");
            SetNullableParameter(cmd, "line2", p.NameLine2 ?? "", "");
            SetNullableParameter(cmd, "hashtag", p.Hashtag ?? "", "");
        }

        /// <summary>
        /// Returns the new program's id.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public int AddProgram(Program p)
        {
            if (string.IsNullOrWhiteSpace(p.Name))
                throw new RecordedException("The program name cannot be blank.");
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                using (MySqlCommand cmd = new MySqlCommand(CreateSql, conn))
                {
                    SetParameters(cmd, p);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    // This is read on the same command right after the insert, while the
                    // connection is still open inside the using block.
                    p.Id = GetAssignedId(cmd);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(CreateSql));
                throw new RecordedException(string.Format("Failed creating the program record for {0}.", p.Name));
            }
            AddAuditItem(GetUserId(), AuditHelper.AuditType.INS, string.Format("added the {0} program", ApplyBold(p.Name)));
            // The new id is also left set on p, so the caller's object carries it after the
            // insert.
            return p.Id;
        }

        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public void UpdateProgram(Program p)
        {
            if (string.IsNullOrWhiteSpace(p.Name))
                throw new RecordedException("The program name cannot be blank.");
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                using (MySqlCommand cmd = new MySqlCommand(UpdateSql, conn))
                {
                    SetParameters(cmd, p);
                    // If no row has p.Id, the update changes nothing and raises no error, but the
                    // audit entry below is still written.
                    cmd.Parameters.AddWithValue("id", p.Id);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(UpdateSql));
                throw new RecordedException(string.Format("Failed updating the program record for {0}.", p.Name));
            }
            AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, string.Format("updated the {0} program", ApplyBold(p.Name)));
        }

        /// <summary>
        /// Removes the program and its dynamic fields.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete, true)]
        public void DeleteProgram(Program p)
        {
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                using (MySqlCommand cmd = new MySqlCommand(DeleteSql, conn))
                {
                    // Only p.Id selects the rows to remove; p.Name is used just in the messages.
                    cmd.Parameters.AddWithValue("id", p.Id);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(DeleteSql));
                throw new RecordedException(string.Format("Failed removing the program {0}.", p.Name));
            }
            // This is written only after the delete batch has returned; a failure throws above and
            // skips it.
            AddAuditItem(GetUserId(), AuditHelper.AuditType.DEL, string.Format("removed the {0} program", ApplyBold(p.Name)));
        }
    }
}
