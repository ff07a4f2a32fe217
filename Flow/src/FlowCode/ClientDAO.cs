/*
 * Reads and writes rows of the client table for data-bound pages. Each read builds a SELECT from
 * the shared column list and hands the command to ReadClients, which opens the connection, maps
 * the rows to Client objects and disposes the command. SaveClient picks the insert or update
 * statement by the client's IsNew flag, and it adds an audit entry only when exactly one row was
 * written. A database error goes to ReportError with the HTML-encoded SQL, and the caller gets a
 * RecordedException with a generic message instead.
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
    /// Data access for the `client` table. Inactive clients are kept, with `active` = 0.
    /// </summary>
    [DataObject]
    public class ClientDAO : BaseDAO
    {
        /// <summary>
        /// The column order here fixes the ordinals ReadClients reads: 0 ID, 1 name, 2 code, 3
        /// active.
        /// </summary>
        private const string SelectSql = "SELECT `ID`, `name`, `code`, `active` FROM `client`";
        private const string CreateSql = "INSERT INTO `client` (`name`, `code`, `active`) VALUES (@name, @code, @active);";
        private const string UpdateSql = "UPDATE `client` SET `name`=@name, `code`=@code, `active`=@active WHERE `ID`=@id;";

        [DataObjectMethod(DataObjectMethodType.Select, true)]
        public List<Client> GetClients(bool includeInactive)
        {
            // When includeInactive is false, the filter keeps only rows with active = 1; either
            // way the list is sorted by name.
            return ReadClients(new MySqlCommand(SelectSql + (includeInactive ? "" : " WHERE `active`=1") + " ORDER BY `name`;"));
        }

        /// <summary>
        /// Returns null when no client has the id.
        /// </summary>
        public Client GetClient(int id)
        {
            var cmd = new MySqlCommand(SelectSql + " WHERE `ID`=@id;");
            cmd.Parameters.AddWithValue("id", id);
            List<Client> list = ReadClients(cmd);
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Returns null when no client has the code.
        /// </summary>
        public Client GetClient(string code)
        {
            var cmd = new MySqlCommand(SelectSql + " WHERE `code`=@code;");
            cmd.Parameters.AddWithValue("code", code);
            List<Client> list = ReadClients(cmd);
            // If several clients share a code, only the first row read is returned.
            return list.Count > 0 ? list[0] : null;
        }

        private List<Client> ReadClients(MySqlCommand cmd)
        {
            var list = new List<Client>();
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                {
                    // The command arrives without a connection. The finally block disposes it
                    // whether the read succeeds or fails, so a caller must not reuse it.
                    cmd.Connection = conn;
                    conn.Open();
                    using (MySqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Only the code column goes through the nullable helper. A NULL in
                            // name or active makes GetString or GetBoolean throw, which ends in
                            // the RecordedException below.
                            list.Add(new Client(r.GetInt32(0), r.GetString(1), GetNullableString(r, 2), r.GetBoolean(3)));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(cmd.CommandText));
                throw new RecordedException("An error occurred while retrieving the clients. Details will be added to the error report.");
            }
            finally
            {
                cmd.Dispose();
            }
            return list;
        }

        /// <summary>
        /// Inserts a new client (its id is set) or updates a stored one. Returns true when a row
        /// was written.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update, true)]
        public bool SaveClient(Client c)
        {
            if (string.IsNullOrWhiteSpace(c.Name))
                throw new RecordedException("The client name cannot be blank.");
            // This is captured before the write, so the audit branch keeps the same
            // insert-or-update choice as the SQL, even after c.Id is set below.
            bool isNew = c.IsNew;
            string sql = isNew ? CreateSql : UpdateSql;
            int rows;
            try
            {
                using (MySqlConnection conn = GetMySQLConnection())
                using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("name", c.Name);
                    // A null code becomes "", so null and empty codes reach SetNullableParameter
                    // as the same value it is compared against.
                    SetNullableParameter(cmd, "code", c.Code ?? "", "");
                    cmd.Parameters.AddWithValue("active", c.Active);
                    // The id parameter is added for both statements, but only UpdateSql refers to
                    // it.
                    cmd.Parameters.AddWithValue("id", c.Id);
                    conn.Open();
                    rows = cmd.ExecuteNonQuery();
                    if (isNew)
                        c.Id = GetAssignedId(cmd);
                }
            }
            catch (Exception ex)
            {
                ReportError(ex, HttpUtility.HtmlEncode(sql));
                throw new RecordedException(string.Format("Failed saving the client record for {0}.", c.Name));
            }
            // An update that names an id with no stored row writes 0 rows. In that case no audit
            // entry is added and false is returned.
            if (rows == 1)
            {
                AddAuditItem(GetUserId(), isNew ? AuditHelper.AuditType.INS : AuditHelper.AuditType.UPD,
                    string.Format("{0} the {1} client ({2})", isNew ? "added" : "updated", ApplyBold(c.Name), c.Active ? "active" : "inactive"));
            }
            return rows == 1;
        }
    }
}
