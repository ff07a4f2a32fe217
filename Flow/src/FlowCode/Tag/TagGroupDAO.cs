using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.ComponentModel;
using System.Data;
using MySql.Data.MySqlClient;
using Flow.Data;
using Flow.Common;

namespace Flow.FlowCode.Tag {
	/// <summary>
	/// Summary description for TagGroupDAO.
	/// </summary>
	public class TagGroupDAO : BaseDAO {

		#region ---------- methods ----------

		/// <summary>
		/// Retrieves the list of Modules for dynamic fields
		/// </summary>
		/// <param name="includeBlank">true to add a blank first row to the returned list</param>
		/// <returns></returns>
		public DataTable GetModuleList(Boolean includeBlank = true)
		{
			DataTable table = new DataTable();
			table.Columns.Add("text");
			table.Columns.Add("value");

			if(includeBlank)
				table.Rows.Add("", "");

			table.Rows.Add("Program", "Program");

			return table;
		}

		/// <summary>
		/// Retrieves DataTable for a dropdown list of groups
		/// </summary>
		/// <param name="addBlankItem">true to add a blank first row to the returned list</param>
		/// <param name="hubId">the hubId for which to retrieve the list; zero for all hubs</param>
		/// <returns></returns>
		public DataTable GetDropDownList(bool addBlankItem, int hubId) {
			// The {0} slot takes the hub WHERE clause or an empty string, so the hub filter is
			// spliced in before ORDER BY.
			string sql = "SELECT g.`ID` AS listId, g.`name` AS listName FROM `tag_group` g {0} ORDER BY g.`name`";
			string whr = GetHubClause(BaseDAO.sWHERE, "g", hubId);
			// The all-hubs id drops the hub filter entirely, whatever GetHubClause returned for
			// it.
			if(hubId == HubDAO.AllHubsId) whr = ""; // no hub where clause for "All"
			sql = string.Format(sql, whr); // apply the hub where clause

			MySqlCommand cmd = new MySqlCommand(sql);

			DataTable dt = base.RunCommand(cmd);
			if(addBlankItem) {
				DataRow dr = dt.NewRow();
				// The placeholder row uses id 0, so callers can treat 0 as "no group chosen".
				dr[0] = 0;
				dr[1] = "choose a group";
				dt.Rows.InsertAt(dr, 0);
			}
			return dt;
		}

		/// <summary>
		/// Returns a list of tag group objects for the specified hub, module and topic.
		/// </summary>
		/// <param name="hubId">the hub id; all hubs id for every hub</param>
		/// <param name="module">the module to filter on; empty for any</param>
		/// <param name="topic">the topic to filter on; empty for any</param>
		/// <returns>list of tag group objects</returns>
		public List<TagGroup> GetTagGroupList(int hubId, string module, string topic) {
			// {0} takes the hub clause and {1} the module/topic filters. The LEFT JOIN keeps
			// groups whose hubID has no matching hub row.
			string sql = "SELECT g.`ID`, g.`name`, g.`module`, g.`topic`, g.`lastModified`, g.`hubID`, h.`hub_name`, g.`code` FROM tag_group g LEFT OUTER JOIN sr_users_hub h ON g.`hubID` = h.`ID` {0} {1}";
			string whr = GetHubClause(BaseDAO.sWHERE, "g", hubId);
			string whr2 = "";
			// For all hubs, "WHERE true" gives the appended " AND ..." filters something to attach
			// to.
			if(hubId == HubDAO.AllHubsId) {
				whr = ""; // no hub where clause for "All"
				whr2 = "WHERE true ";
			}

			// With a specific hub, whr2 begins with " AND" and relies on the hub clause in {0}
			// already opening the WHERE.
			if(!string.IsNullOrEmpty(module))
				whr2 += " AND g.`module` = @module ";

			if(!string.IsNullOrEmpty(topic))
				whr2 += " AND g.`topic` = @topic ";

			// instantiate an empty list
			List<TagGroup> tagGroupList = new List<TagGroup>();
			try {
				// get a connection
				using(MySqlConnection conn = base.GetMySQLConnection()) {
					conn.Open();
					// set up the command
					using(MySqlCommand cmd = new MySqlCommand(string.Format(sql, whr, whr2), conn)) {
						if(!string.IsNullOrEmpty(module))
							cmd.Parameters.AddWithValue("module", module);
						if(!string.IsNullOrEmpty(topic))
							cmd.Parameters.AddWithValue("topic", topic);

						// execute the command
						using(MySqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess)) {
							while(reader.Read()) {
								TagGroup tagGroup = new TagGroup();
								tagGroup.Id = reader.GetInt32(0);
								tagGroup.Name = reader.GetString(1);
								tagGroup.Module = base.GetNullableString(reader, 2);
								tagGroup.Topic = base.GetNullableString(reader, 3);
								tagGroup.ModifiedDate = reader.GetDateTime(4);
								// A NULL hubID maps to the all-hubs id and name, so ungrouped rows
								// read back as "All".
								tagGroup.HubId = base.GetNullableInt(reader, 5, HubDAO.AllHubsId);
								tagGroup.HubName = base.GetNullableString(reader, 6, HubDAO.AllHubsName);
								tagGroup.Code = base.GetNullableString(reader, 7);
								// add the tag group to the list
								tagGroupList.Add(tagGroup);
							} // end process reader
						} // end using the reader
						// close the connection
						conn.Close();
					} // end using the command
				} // end using the connection
			} //end try
			catch(Exception ex) {
				// The logged SQL is the unformatted template, so the actual filters are not
				// recorded.
				base.ReportError(ex, HttpUtility.HtmlEncode(sql));
				throw;
			}
			return tagGroupList;
		}


		/// <summary>
		/// Returns a single tag group object matching the specified id.
		/// 
		/// To use ConfigTagGroupCmd and GetTagGroup (below), calling from a dynamic list data source:
		/// (1) only have to configure the command once up front.
		/// (2) for each row of data coming thru, simply call GetTagGroup with the same command.
		/// 
		/// </summary>
		/// <param name="groupId">the id of the group to retrieve</param>
		/// <returns>an instance of TagGroup</returns>
		public TagGroup GetTagGroup(int groupId) {
			string sql = GetTagGroupSql;
			TagGroup t = null;
			try {
				// get a connection
				using(MySqlConnection conn = base.GetMySQLConnection()) {
					conn.Open();
					// setup the command
					using(MySqlCommand cmd = new MySqlCommand(sql, conn)) {
						// Binds the id and sets the SQL before the two-argument overload runs, so
						// that overload skips reconfiguring.
						ConfigTagGroupCmd(cmd, groupId);
						t = GetTagGroup(groupId, cmd);

						conn.Close();
					}
				}
			} //end try
			catch(Exception ex) {
				base.ReportError(ex, HttpUtility.HtmlEncode(sql));
				throw;
			}
			return t;
		}

		/// <summary>
		/// configure command for getting TagGroup by id
		/// </summary>
		/// <param name="cmd">cmd to configure</param>
		/// <param name="groupId">id of group to get</param>
		public void ConfigTagGroupCmd(MySqlCommand cmd, int groupId) {
			// set up the command
			if(cmd.Parameters.Contains("groupId"))
				cmd.Parameters["groupId"].Value = groupId;
			else
				cmd.Parameters.AddWithValue("groupId", groupId);

			cmd.CommandText = GetTagGroupSql;
			// Instance state: it tells the next GetTagGroup(id, cmd) call on this DAO that the
			// command is ready.
			isConfigured = true;
		}

		/// <summary>
		/// uses preconfigured SQL command object that is configured by ConfigTagGroupCmd above
		/// </summary>
		public TagGroup GetTagGroup(int groupId, MySqlCommand cmd) {
			TagGroup tagGroup = null;
			// Without a prior configure call, the command is configured here for this id.
			if(!isConfigured)
				ConfigTagGroupCmd(cmd, groupId);

			// execute the command
			using(MySqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess)) {
				// Returns null when no row matches the id.
				if(reader.Read()) {
					// get the tag group
					tagGroup = new TagGroup();
					tagGroup.Id = reader.GetInt32(0);
					tagGroup.Name = reader.GetString(1);
					tagGroup.Module = base.GetNullableString(reader, 2);
					tagGroup.Topic = base.GetNullableString(reader, 3);
					tagGroup.ModifiedDate = reader.GetDateTime(4);
					tagGroup.HubId = base.GetNullableInt(reader, 5, HubDAO.AllHubsId);
					tagGroup.HubName = base.GetNullableString(reader, 6, HubDAO.AllHubsName);
					tagGroup.Code = base.GetNullableString(reader, 7);
				}
			}//end using the reader
			// The flag resets after every read, so each reuse of the command must be reconfigured
			// again or it configures itself.
			isConfigured = false;
			return tagGroup;
		}

		/// <summary>
		/// Adds a new tag group to the database
		/// </summary>
		/// <param name="t">tag group to insert into the database</param>
		[DataObjectMethod(DataObjectMethodType.Insert, true)]
		public int Add(TagGroup t) {
			string sql = "INSERT INTO `tag_group` (`name`, `hubID`, `module`, `topic`, `code`) VALUES(@groupName, @hubId, @module, @topic, @code);";
			int rc = 0, cnt = 0, cntCode = 0;

			// check that the group name isn't null or empty
			if(string.IsNullOrWhiteSpace(t.Name))
				throw new RecordedException("The group name cannot be blank.");

			try {
				// get a connection
				using(MySqlConnection conn = base.GetMySQLConnection()) {
					conn.Open();
					// setup the command
					using(MySqlCommand cmd = new MySqlCommand(checkNameSql, conn)) {
						// Id 0 excludes no real row, so the duplicate checks count every existing
						// group.
						cmd.Parameters.AddWithValue("groupId", 0);
						cmd.Parameters.AddWithValue("groupName", t.Name);
						cmd.Parameters.AddWithValue("code", t.Code);
						// check if the group is already present
						cnt = Convert.ToInt32(cmd.ExecuteScalar());

						// check if the code is already present
						cmd.CommandText = checkCodeSql;
						// The same parameter set serves both checks, since checkCodeSql uses @code
						// and @groupId as well.
						cntCode = Convert.ToInt32(cmd.ExecuteScalar());

						if(cnt == 0 && cntCode == 0) {
							// nope -- insert the tag group
							cmd.Parameters.RemoveAt(0); // remove groupId param
							cmd.CommandText = sql;
							cmd.Parameters.AddWithValue("module", t.Module);
							cmd.Parameters.AddWithValue("topic", t.Topic);
							// A HubId of 0 is stored as NULL, the same NULL that reads back as all
							// hubs.
							SetNullableParameter(cmd, "hubId", t.HubId, 0);
							cmd.ExecuteNonQuery();
							// get the assigned group id
							rc = base.GetAssignedId(cmd);
						}
						conn.Close();
					} //end the command
				} //end the connection
			} // end try
			catch(Exception ex) {
				base.ReportError(ex, HttpUtility.HtmlEncode(sql));
				// The check-and-insert is not in a transaction, so a concurrent add with the same
				// name could pass the check in between.
				throw new Exception("An error occured while trying to add the group.", ex);
			}
			// Clash results are turned into exceptions outside the try, so these messages are not
			// wrapped as a generic add error.
			if(cnt != 0) {
				// the group name is already defined
				throw new RecordedException("The group name is in use. Please change and try again.");
			} else if(cntCode != 0) {
				// the code is already in use
				throw new RecordedException("The automation name is in use. Please change and try again.");
			} else {
				// group inserted, add an audti item
				HubDAO hubDao = new HubDAO();
				base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.INS
					, String.Format("added the {0} dynamic field group in content group {1}.", base.ApplyBold(t.Name), base.ApplyBold(hubDao.GetHubName(t.HubId))));
				return rc;
			}
		}

		/// <summary>
		/// Deletes a tag group from the database for a specified tag group
		/// </summary>
		/// <param name="t">tag group to be deleted</param>
		[DataObjectMethod(DataObjectMethodType.Delete, true)]
		public void Delete(TagGroup t) {
			string sql = "DELETE FROM `tag_group` WHERE `ID`=@groupId;";
			string groupName = t.Name;
			try {
				// get a connection
				using(MySqlConnection conn = base.GetMySQLConnection()) {
					// setup the command
					using(MySqlCommand cmd = new MySqlCommand(sql, conn)) {
						// The delete affects only the group row. Its tag_group_key items are
						// removed separately through DelAll.
						cmd.Parameters.AddWithValue("groupId", t.Id);
						conn.Open();
						// start a transaction
						using(MySqlTransaction transaction = conn.BeginTransaction()) {
							// delete the group from the database
							cmd.ExecuteNonQuery();
							// transaction complete
							transaction.Commit();
						}
						conn.Close();
					} //end using the command
				}//end using the connection
			}//end try
			catch(Exception ex) {
				base.ReportError(ex, HttpUtility.HtmlEncode(sql));
				// The audit entry is written only after the delete succeeds. A missing id still
				// counts as success.
				throw new Exception(String.Format("An error occured while trying to remove the dynamic field group {0}.", groupName), ex);
			}
			// group removed
			base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.DEL
				, String.Format("removed the {0} dynamic field group", base.ApplyBold(groupName)));
		}

		/// <summary>
		/// Updates the specified tag group by writing new values to persistent store
		/// </summary>
		/// <param name="g">tag group object with new values</param>
		/// <param name="original_g">tag group with old values</param>
		[DataObjectMethod(DataObjectMethodType.Update, true)]
		public void Update(TagGroup g, TagGroup original_g) {
			TagGroup oldTagGroup = original_g;
			int rc = 0, cnt = 0, cntCode = 0;
			Boolean checkName = false;
			string sql = "UPDATE `tag_group` SET ";
			// to set as part of the SET clause
			StringBuilder sbSet = new StringBuilder(5);
			// to set as part fo the WHERE clause
			StringBuilder sbKeys = new StringBuilder(" WHERE `ID`=@id ", 5);
			MySqlCommand cmd = new MySqlCommand();

			// check that the group name isn't null or empty
			if(string.IsNullOrWhiteSpace(g.Name))
				throw new RecordedException("The group name cannot be blank.");

			// only update the row if there's a change to the data that we update
			if(g.Name != oldTagGroup.Name) {
				// add the name change
				sbSet.Append("`name`=@groupName,");
				sbKeys.Append(" AND `name`=@old_groupName");
				// add the name parameter
				cmd.Parameters.AddWithValue("groupName", g.Name);
				cmd.Parameters.AddWithValue("old_groupName", oldTagGroup.Name);
				checkName = true;
			}
			if(g.Code != oldTagGroup.Code) {
				// add the code change
				sbSet.Append("`code`=@code,");
				sbKeys.Append(" AND IFNULL(`code`,'')=IFNULL(@old_code,'')");
				// add the parameter
				cmd.Parameters.AddWithValue("code", g.Code);
				cmd.Parameters.AddWithValue("old_code", oldTagGroup.Code);
				// A code change also triggers the duplicate checks. Both the name and the code are
				// checked whenever either one changes.
				checkName = true;
			}
			if(g.Module != oldTagGroup.Module) {
				// add the module change
				sbSet.Append("`module`=@module,");
				sbKeys.Append(" AND IFNULL(`module`,'')=IFNULL(@old_module,'')");
				// add the param
				cmd.Parameters.AddWithValue("module", g.Module);
				cmd.Parameters.AddWithValue("old_module", oldTagGroup.Module);
			}
			if(g.Topic != oldTagGroup.Topic) {
				// add the topic change
				sbSet.Append("`topic`=@topic,");
				sbKeys.Append(" AND IFNULL(`topic`,'')=IFNULL(@old_topic,'')");
				// add the param
				cmd.Parameters.AddWithValue("topic", g.Topic);
				cmd.Parameters.AddWithValue("old_topic", oldTagGroup.Topic);
			}
			if(g.HubId != oldTagGroup.HubId) {
				// add the hub id change
				sbSet.Append("`hubID`=@hubId,");
				SetNullableParameter(cmd, "hubId", g.HubId, 0);
				// custom key for the "Where" clause (as multiple params might need to be added) If the hub is 0 then we need to test for NULL rather than a value
				if(oldTagGroup.HubId == 0) {
					sbKeys.Append(" AND `hubID` IS NULL");
				} else {
					cmd.Parameters.AddWithValue("old_hubId", oldTagGroup.HubId);
					// prep the part of the WHERE clause
					sbKeys.Append(" AND `hubID`=@old_hubId");
				}
			}

			// using the above changes, do we have any work to do?
			if(cmd.Parameters.Count == 0)
				return;
			cmd.Parameters.AddWithValue("@id", g.Id);

			// now build the sql string with these changes included
			sql += sbSet.ToString().TrimEnd(new char[]{','}) + sbKeys.ToString();
			cmd.CommandText = (sql);

			try {
				// get a connection
				using(MySqlConnection conn = base.GetMySQLConnection()) {
					conn.Open();
					// stick this connection in our command
					cmd.Connection = conn;
					// The duplicate checks run only when the name or code changed. Otherwise cnt
					// and cntCode stay 0 and the update proceeds.
					if(checkName) {
						// setup the command
						using(MySqlCommand cmdChk = new MySqlCommand(checkNameSql, conn)) {
							cmdChk.Parameters.AddWithValue("groupName", g.Name);
							cmdChk.Parameters.AddWithValue("groupId", g.Id);
							cmdChk.Parameters.AddWithValue("code", g.Code);
							// check if the group is already present
							cnt = Convert.ToInt32(cmdChk.ExecuteScalar());

							// check if the code is already present
							cmdChk.CommandText = checkCodeSql;
							cntCode = Convert.ToInt32(cmdChk.ExecuteScalar());
						}
					}

					// check if the group exists
					if(cnt == 0	&& cntCode == 0) {
						// Run the command
						rc = cmd.ExecuteNonQuery();
						switch(rc) {
							case 1: // success
								break;
							// Zero rows means the id or an old value no longer matches, so another
							// edit got in first.
							case 0: // data changed
								throw new RecordModifiedException(String.Format("The data in the {0} dynamic field group record has changed since you retrieved it so your changes were not applied. Please review and try again if necessary.", g.Name));
							default: // nothing worked
								throw new Exception(String.Format("Failed updating the dynamic field group record for {0} (id={1}).", g.Name, g.Id));
						} // end switch for command return
					}
				} //end the connection
			}// end try
			catch(WarningException ex) {
				base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.INF, ex.Message);
				throw;
			}
			catch(RecordModifiedException) {
				throw;
			}
			catch(Exception ex) {
				base.ReportError(ex, HttpUtility.HtmlEncode(sql));
				throw;
			}
			finally {
				// The command was created outside the using blocks, so it is disposed here on
				// every path.
				cmd.Dispose();
			}

			// A clash skips the update entirely and is reported after the connection is closed.
			if(cnt != 0) {
				// the group is already defined
				throw new RecordedException("The group name is in use. Please change and try again.");
			} else if(cntCode != 0) {
				// the code is already in use
				throw new RecordedException("The automation name is in use. Please change and try again.");
			} else {
				// updated
				try {
					if(g.Name != oldTagGroup.Name) {
						// the name changed
						base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.UPD
							, String.Format("changed the name for the {0} dynamic field group from {1} to {2}.", base.ApplyBold(g.Name), base.ApplyBold(oldTagGroup.Name), base.ApplyBold(g.Name)));
					}
					if(g.Module != oldTagGroup.Module) {
						// module changed
						base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.UPD
							, String.Format("changed the module for the {0} dynamic field group from {1} to {2}.", base.ApplyBold(g.Name), base.ApplyBold(oldTagGroup.Module), base.ApplyBold(g.Module)));
					}
					if(g.Topic != oldTagGroup.Topic) {
						// topic changed
						base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.UPD
							, String.Format("changed the topic for the {0} dynamic field group from {1} to {2}.", base.ApplyBold(g.Name), base.ApplyBold(oldTagGroup.Topic), base.ApplyBold(g.Topic)));
					}
					if(g.Code != oldTagGroup.Code) {
						// code changed
						base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.UPD
							, String.Format("changed the code for the {0} dynamic field group from {1} to {2}.", base.ApplyBold(g.Name), base.ApplyBold(oldTagGroup.Code), base.ApplyBold(g.Code)));
					}
					if(g.HubId != oldTagGroup.HubId) {
						HubDAO hubDAO = new HubDAO();
						base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.UPD
							, String.Format("changed the content group of the {0} dynamic field group from {1} to {2}."
								, base.ApplyBold(g.Name), base.ApplyBold(hubDAO.GetHubName(oldTagGroup.HubId)), base.ApplyBold(hubDAO.GetHubName(g.HubId))));
					}
				} catch(Exception ex) {
					// audit failed, fyi
					base.ReportError(ex, String.Format("Error encountered while saving audit records for changes to dynamic field group {0}.", g.Name));
					// The update has already been committed when an audit write fails, so this
					// exception does not mean the change was rejected.
					throw new Exception("Audit records for this change were not all generated.", ex);
				}
			}
		}

		/// <summary>
		/// Updates the name of a tag group in the database
		/// </summary>
		/// <param name="groupName">the new group name</param>
		/// <param name="old_groupName">the current group name</param>
		/// <param name="old_groupId">the id of the group</param>
		public int UpdateName(string groupName, string old_groupName, int old_groupId) {
			string sql = "UPDATE `tag_group` SET `name`=@groupName WHERE `ID`=@groupId;";
			int cnt = 0, rc = 0;
			int groupId = old_groupId;

			// check that the group name isn't null or empty
			if(string.IsNullOrWhiteSpace(groupName))
				throw new RecordedException("The group name cannot be blank.");

			// only update the row if there's a change to the data that we update
			if(groupName != old_groupName) {
				try {
					// get a connection
					using(MySqlConnection conn = base.GetMySQLConnection()) {
						// setup the command
						using(MySqlCommand cmd = new MySqlCommand(checkNameSql, conn)) {
							cmd.Parameters.AddWithValue("groupName", groupName);
							// Passing the group's own id excludes it, so a case-only rename of the
							// same group is not counted as a clash.
							cmd.Parameters.AddWithValue("groupId", groupId);
							conn.Open();
							// check if the group exists
							cnt = Convert.ToInt32(cmd.ExecuteScalar());
							if(cnt == 0) {
								// name not in use, change to update command
								cmd.CommandText = (sql);
								// run the command
								rc = cmd.ExecuteNonQuery();
							}
							conn.Close();
						} //end using command
					} //end the connection
				}// end Try
				catch(Exception ex) {
					base.ReportError(ex, HttpUtility.HtmlEncode(sql));
					throw new Exception("An error occured while trying to update the group name.", ex);
				};

				if(cnt != 0) {
					// the group existed
					throw new RecordedException("The group name is in use. Please change and try again.");
				} else {
					// group didn't exist... updated
					base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.UPD
						, String.Format("updated the {0} dynamic field group name from {1} to {0}", base.ApplyBold(groupName), base.ApplyBold(old_groupName)));
				}
			}
			return rc;
		}

		/// <summary>
		/// removes a key value pair from a tag group
		/// </summary>
		/// <param name="itemId">the id of the pair to remove</param>
		public void DelItem(int itemId) {
			try {
				// get a connection
				using(MySqlConnection conn = base.GetMySQLConnection()) {
					conn.Open();
					// start a transaction
					using(MySqlTransaction transaction = conn.BeginTransaction()) {
						// setup the command
						using(MySqlCommand cmd = new MySqlCommand("DELETE FROM `tag_group_key` WHERE `ID`=@itemId", conn)) {
							cmd.Parameters.AddWithValue("itemId", itemId);
							// remove the item
							cmd.ExecuteNonQuery();
							// transaction complete
							transaction.Commit();
							conn.Close();
						} //end the command
					} //end the transaction
				} //end the connection
			}// end try
			catch(Exception ex) {
				base.ReportError(ex, HttpUtility.HtmlEncode("DELETE FROM `tag_group_key` WHERE `ID`=@itemId"));
				// The original exception is logged but not attached as an inner exception, so
				// callers see only this message.
				throw new RecordedException(string.Format("Failed removing the dynamic field."));
			}
		}

		/// <summary>
		/// Removes all key-value pairs from a tag group
		/// </summary>
		/// <param name="groupId">the id of the group</param>
		public void DelAll(int groupId, String groupName) {
			try {
				// get a connection
				using(MySqlConnection conn = base.GetMySQLConnection()) {
					conn.Open();
					// start a transaction
					using(MySqlTransaction transaction = conn.BeginTransaction()) {
						// setup the command
						using(MySqlCommand cmd = new MySqlCommand("DELETE FROM `tag_group_key` WHERE `groupID`=@groupId", conn)) {
							cmd.Parameters.AddWithValue("groupId", groupId);
							// remove the items
							cmd.ExecuteNonQuery();
							// transaction complete
							transaction.Commit();
							conn.Close();
						} //end the command
					} //end the transaction
				} //end the connection
			}// end try
			catch(Exception ex) {
				base.ReportError(ex, HttpUtility.HtmlEncode("DELETE FROM `tag_group_key` WHERE `groupID`=@groupId"));
				throw new RecordedException(string.Format("Failed removing all the items from the group."));
			}
			// items deleted, add the audit message
			base.AddAuditItem(base.GetUserId(), AuditHelper.AuditType.DEL
				, String.Format("removed all group dynamic fields for the {0} group.", base.ApplyBold(groupName)));
		}
		#endregion --------------------

		#region ---------- SQL ----------
		// Tag Group;  has:  group Id, group name, module name, topic, hub and code.
		private readonly string GetTagGroupSql = "SELECT g.`ID`, g.`name`, g.`module`, g.`topic`, g.`lastModified`, g.`hubID`, h.`hub_name`, g.`code` FROM tag_group g LEFT OUTER JOIN sr_users_hub h ON g.`hubID` = h.`ID` WHERE g.`ID` = @groupId";
		private const string checkNameSql = "SELECT COUNT(*) cnt FROM `tag_group` WHERE LOWER(`name`)=LOWER(@groupName) AND `ID`<>@groupId";
		/// <summary>
		/// LOWER(NULL) never equals anything, so a NULL code never counts as a clash.
		/// </summary>
		private const string checkCodeSql = "SELECT COUNT(*) cnt FROM `tag_group` WHERE LOWER(`code`)=LOWER(@code) AND `ID`<>@groupId";
		#endregion

		/// <summary>
		/// true if command has been configured, false otherwise
		/// </summary>
		private bool isConfigured = false;

	}
}
