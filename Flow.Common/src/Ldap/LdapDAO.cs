/*
 * Reads, inserts, updates and deletes rows of the ldap_user_dn table, mapping the ID, name and
 * path columns to the UserDn properties Id, Name and Dn. Each method opens its own connection from
 * GetMySQLConnection, runs one parameterized statement and closes it, so calls share no connection
 * or state. Any exception goes to ErrorHelper.ReportError with the HTML-encoded SQL text and is
 * then rethrown, so callers still see the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using System.Web;

namespace Flow.Common.Ldap {
	public class LdapDAO : BaseMySqlDAO {
		#region READ

		public List<UserDn> GetUserDns() {
			var ret = new List<UserDn>();
			string sql = "SELECT `ID`, `name`, `path` FROM `ldap_user_dn` ORDER BY `name`;";
			try {
				using (var conn = GetMySQLConnection()) {
					using (var cmd = new MySqlCommand(sql, conn)) {
						conn.Open();
						// SequentialAccess reads columns in ordinal order, as the reads of 0, 1
						// and 2 below do; keep that order when changing them.
						using (MySqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SequentialAccess)) {
							while (rdr.Read()) {
								UserDn userDn = new UserDn();
								userDn.Id = rdr.GetUInt32(0);
								userDn.Name = rdr.GetString(1);
								userDn.Dn = rdr.GetString(2);

								ret.Add(userDn);
							}
						}

						conn.Close();
					}
				}
			} catch(Exception e)
			{
				ErrorHelper.ReportError(e, HttpUtility.HtmlEncode(sql));
				throw;
			}
			// An empty table gives an empty list; rows come back sorted by name.
			return ret;
		}

		public UserDn GetUserDn(uint id) {
			UserDn ret = null;
			string sql = "SELECT `ID`, `name`, `path` FROM `ldap_user_dn` WHERE `ID` = @id;";
			try {
				using (var conn = GetMySQLConnection()) {
					using (var cmd = new MySqlCommand(sql, conn)) {
						conn.Open();
						cmd.Parameters.AddWithValue("id", id);
						using (MySqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SequentialAccess)) {
							// At most one row is read; an unknown id leaves ret null, and null is
							// returned.
							if (rdr.Read()) {
								ret = new UserDn();
								ret.Id = rdr.GetUInt32(0);
								ret.Name = rdr.GetString(1);
								ret.Dn = rdr.GetString(2);
							}
						}
						conn.Close();
					}
				}
			} catch(Exception e)
			{
				ErrorHelper.ReportError(e, HttpUtility.HtmlEncode(sql));
				throw;
			}
			return ret;
		}
		#endregion

		#region CREATE
		public UserDn Add(UserDn item) {
			// A null item never reaches the database and makes the method return null.
			if (item == null) return null;

			string sql = "INSERT INTO `ldap_user_dn`(`name`, `path`) VALUES (@name, @path);";

			try {
				using (var conn = GetMySQLConnection()) {
					using (var cmd = new MySqlCommand(sql, conn)) {
						conn.Open();
						cmd.Parameters.AddWithValue("name", item.Name);
						cmd.Parameters.AddWithValue("path", item.Dn);
						cmd.ExecuteNonQuery();

						// The generated key is written back into the caller's object, and that
						// same instance is returned.
						item.Id = Convert.ToUInt32(cmd.LastInsertedId);

						conn.Close();
					}
				}
			} catch(Exception e)
			{
				ErrorHelper.ReportError(e, HttpUtility.HtmlEncode(sql));
				throw;
			}

			return item;
		}
		#endregion

		#region DELETE

		public void Delete(UserDn item) {
			if (item == null) return;

			string sql = "DELETE FROM `ldap_user_dn` WHERE `ID` = @id;";

			try {
				using (var conn = GetMySQLConnection()) {
					using (var cmd = new MySqlCommand(sql, conn)) {
						conn.Open();
						cmd.Parameters.AddWithValue("id", item.Id);
						cmd.ExecuteNonQuery();
						conn.Close();
					}
				}
			} catch(Exception e)
			{
				ErrorHelper.ReportError(e, HttpUtility.HtmlEncode(sql));
				throw;
			}
		}
		#endregion

		#region UPDATE
		public void Update(UserDn item) {
			// A null item does nothing; an Id matching no row changes nothing and raises no error,
			// since the affected-row count is not checked.
			if (item == null) return;

			string sql = "UPDATE `ldap_user_dn` SET `name` = @name, `path` = @path WHERE `ID` = @id;";

			try {
				using (var conn = GetMySQLConnection()) {
					using (var cmd = new MySqlCommand(sql, conn)) {
						conn.Open();
						cmd.Parameters.AddWithValue("id", item.Id);
						cmd.Parameters.AddWithValue("name", item.Name);
						cmd.Parameters.AddWithValue("path", item.Dn);
						cmd.ExecuteNonQuery();
						conn.Close();
					}
				}
			} catch(Exception e)
			{
				ErrorHelper.ReportError(e, HttpUtility.HtmlEncode(sql));
				throw;
			}
		}
		#endregion

	}
}
