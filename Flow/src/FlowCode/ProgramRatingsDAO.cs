/*
 * Defines the ProgramRating record (a code and an optional disclaimer) and a DAO over the
 * program_ratings table that lists, checks, reads, inserts, updates and deletes ratings by code.
 * Adding a code that already exists is routed to the update path, so AddProgramRating behaves as
 * insert-or-update. Write failures go to ReportError and are replaced by a RecordedException. Each
 * successful insert, delete or update is recorded with AddAuditItem. The DataObject attributes let
 * data-source controls find the select, insert and update methods.
 */
using System;
using System.Data;
using System.Web;
using Flow.Data;
using MySql.Data.MySqlClient;
using Flow.Common;
using System.ComponentModel;

namespace Flow.FlowCode
{
    /// <summary>
    /// Object to represent a program rating (TV-PG, etc) displayed in GalbeVik and pulled from Designer
    /// </summary>
    [Serializable]
    public class ProgramRating : BaseObject
    {
        private string _code;

        public ProgramRating()
        {
        }

        /// <summary>
        /// Unlike the other constructors, this one passes false to the BaseObject constructor.
        /// </summary>
        public ProgramRating(string code) : base(false)
        {
            Code = code;
        }

        public ProgramRating(string code, string disclaimer)
        {
            Code = code;
            Disclaimer = disclaimer;
        }

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string Disclaimer { get; set; }
    }

    /// <summary>
    /// Retrieves Program Rating options (displayed in the Program Editor for Talmevia) for different countries
    /// </summary>
    [DataObject]
    public class ProgramRatingsDAO : BaseDAO
    {
        private const string SelectAllRatingsSql = "SELECT `code`, `disclaimer` FROM `program_ratings` ORDER BY `code` ASC;";
        private const string FindValidRatingSql = "SELECT `code` FROM `program_ratings` WHERE `code` = @code;";
        private const string CreateSql = "INSERT INTO `program_ratings` (`code`, `disclaimer`) VALUES (@code, @disclaimer);";

        /// <summary>
        /// The command is created without a connection and handed to the base class's RunCommand;
        /// its DataTable is returned as-is, ordered by code.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public DataTable GetProgramRatingsList()
        {
            DataTable dt = null;
            string sql = SelectAllRatingsSql;
            using (var cmd = new MySqlCommand(sql))
            {
                dt = RunCommand(cmd);
            }
            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public bool ProgramRatingsExists(string rating)
        {
            DataTable dt = null;
            string sql = FindValidRatingSql;
            using (var cmd = new MySqlCommand(sql))
            {
                cmd.Parameters.AddWithValue("code", rating);
                dt = RunCommand(cmd);
            }

            // True when at least one row has the given code. AddProgramRating uses this check to
            // choose between insert and update.
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Default insert method for data-source controls; it only forwards to AddProgramRating.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert, true)]
        public void AddRating(ProgramRating rating)
        {
            AddProgramRating(rating);
        }

        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public void AddProgramRating(ProgramRating rating)
        {
            // The existence check and the insert are separate round trips. An existing code is
            // updated instead, which writes an update audit entry rather than an insert one.
            if (ProgramRatingsExists(rating.Code))
            {
                UpdateProgramRating(rating);
                return;
            }
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    using (MySqlCommand cmd = new MySqlCommand(CreateSql, conn))
                    {
                        cmd.Parameters.AddWithValue("code", rating.Code);
                        SetNullableParameter(cmd, "disclaimer", rating.Disclaimer, "");

                        conn.Open();
                        // Any result other than exactly one inserted row throws inside the try, so
                        // it reaches the catch below just like a database error.
                        if (cmd.ExecuteNonQuery() != 1)
                        {
                            conn.Close();
                            throw new Exception(String.Format("Failed creating the program rating record for {0}.", rating.Code));
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception goes only to ReportError. Callers see a RecordedException
                // that carries the code in its message.
                ReportError(ex, HttpUtility.HtmlEncode(CreateSql));
                throw new RecordedException(String.Format("Failed creating the program rating record for {0}.", rating.Code));
            }
            // Reached only after a successful insert.
            AddAuditItem(GetUserId(), AuditHelper.AuditType.INS,
                  string.Format("added the rating code: {0};", ApplyBold(rating.Code)));
        }

        /// <summary>
        /// Convenience overload that builds a ProgramRating from raw values and takes the same
        /// insert-or-update path.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public void AddProgramRating(string code, string disclaimer)
        {
            ProgramRating rating = new ProgramRating(code, disclaimer);
            AddProgramRating(rating);
        }
        public void DeleteProgramRating(ProgramRating rating)
        {
            string sql = "DELETE FROM `program_ratings` WHERE `code` = @code;";
            try
            {
                using (var conn = GetMySQLConnection())
                {
                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("code", rating.Code);
                        conn.Open();
                        // The affected-row count is ignored, so deleting a code that does not
                        // exist still succeeds and is audited.
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw new RecordedException(String.Format("Failed removing the program rating {0}.", rating.Code));
            }
            AddAuditItem(GetUserId(), AuditHelper.AuditType.DEL,
                    string.Format("removed the rating code: {0};", ApplyBold(rating.Code)));
        }

        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public bool UpdateProgramRating(ProgramRating rating)
        {
            bool updated = UpdateRatingDB(rating);
            // UpdateRatingDB either returns true or throws, so every call that returns writes the
            // audit entry.
            if (updated)
            {
                AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD,
                           String.Format("Updated the {0} program rating", ApplyBold(rating.Code)));
            }
            return updated;
        }

        private bool UpdateRatingDB(ProgramRating rating)
        {
            string sql = "UPDATE `program_ratings` SET `disclaimer` = @disclaimer WHERE `code` = @code;";
            var retVal = false;
            try
            {
                using (var cmd = new MySqlCommand(sql))
                {
                    cmd.Parameters.AddWithValue("code", rating.Code);
                    SetNullableParameter(cmd, "disclaimer", rating.Disclaimer, "");

                    using (var conn = GetMySQLConnection())
                    {
                        cmd.Connection = conn;
                        conn.Open();
                        var rows = cmd.ExecuteNonQuery();
                        // Only -1 counts as failure. Zero affected rows, for example a code not in
                        // the table, still returns true.
                        if (rows == -1)
                        {
                            conn.Close();
                            throw new Exception(string.Format("Failed updating the program rating record for {0}.", rating.Code));
                        }
                        retVal = true;
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw new RecordedException(string.Format("Failed updating the program rating record for {0}.", rating.Code));
            }
            return retVal;
        }

        /// <summary>
        /// Overload for data-source controls that wraps the raw values in a ProgramRating and uses
        /// the same update-and-audit path.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public bool UpdateProgramRating(string code, string disclaimer)
        {
            ProgramRating rating = new ProgramRating(code, disclaimer);
            return UpdateProgramRating(rating);
        }

        public ProgramRating GetProgramRating(string code)
        {
            ProgramRating rating = null;
            string sql = "SELECT `code`, `disclaimer` FROM `program_ratings` WHERE `code` = @code;";
            try
            {
                using (var conn = GetMySQLConnection())
                {
                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@code", code);
                        conn.Open();

                        using (var reader = cmd.ExecuteReader())
                        {
                            // The returned rating uses the code that was passed in, with the
                            // disclaimer from column 1. With no match, the result stays null.
                            if (reader.Read())
                            {
                                rating = new ProgramRating(code, GetNullableString(reader, 1));
                            }
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported but not rethrown, so null means either that the code does
                // not exist or that the query failed.
                ReportError(ex, HttpUtility.HtmlEncode(sql));
            }
            return rating;
        }
        
        /// <summary>
        /// Accepts a comma-separated ORDER BY list only if every entry, after lowercasing,
        /// trimming, and removing a trailing " desc" and then a trailing " asc", is code,
        /// disclaimer or empty. Any other entry throws ArgumentException.
        /// </summary>
        private void VerifySortColumns(string sortColumns)
        {
            // Only use whitelisted columns
            string[] columns = sortColumns.ToLowerInvariant().Split(',');
            foreach (string column in columns)
            {
                var sortableColumn = column.Trim();
                // The desc check runs before the asc check. So "Code ASC DESC" reduces to "code"
                // and passes, while "name asc" reduces to "name" and throws.
                if (sortableColumn.EndsWith(" desc"))
                {
                    sortableColumn = sortableColumn.Substring(0, sortableColumn.Length - " desc".Length).Trim();
                }

                if (sortableColumn.EndsWith(" asc"))
                {
                    sortableColumn = sortableColumn.Substring(0, sortableColumn.Length - " asc".Length).Trim();
                }

                switch (sortableColumn)
                {
                    case "code":
                    case "disclaimer":
                    // Empty entries, such as the one left by a trailing comma in "code,", are
                    // allowed.
                    case "":
                        break;
                    default:
                        throw new ArgumentException("SortColumns contains an invalid column name.");
                }
            }
        }
    }
}
