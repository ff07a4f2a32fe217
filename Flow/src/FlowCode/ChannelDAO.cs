/*
 * Reads and writes rows of the MySQL `channel` table and writes an audit entry after each
 * successful change. A channel is disabled by setting `deleted`=1 rather than removing the row,
 * and DeleteChannel is the only path that removes rows. Counting and the license checks look only
 * at rows with `deleted`=0. The limit values come from a new Serial instance on each read. Write
 * failures are logged through ReportError and rethrown as RecordedException, while the
 * single-channel loaders log errors and return null. UpdateChannel loads the stored row first, and
 * comparing that row with the incoming one decides the SQL statement, the limit check and the
 * audit text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using MySql.Data.MySqlClient;
using Flow.Common;
using Flow.Data;



namespace Flow.FlowCode
{
  public class ChannelDAO : BaseDAO
  {

    /// <summary>
    /// Placeholder text. PickHubLocation also becomes the HubName when the join below finds no hub
    /// name.
    /// </summary>
    public static string PickHubLocation = "[select one]";
    public static string PickChannelText = "[choose a channel]";
    public static int PickChannelValue = 0;
    /// <summary>
    /// Preference key used to store and read the default snipe segment delay.
    /// </summary>
    private static readonly string SnipeSegmentDelayKey = "SnipeSegmentDelay";

    private const string CheckNameSql = @"SELECT COUNT(*) FROM `channel` WHERE LOWER(`name`) = LOWER(@name) AND  `id` != @id;";
    /// <summary>
    /// `deleted` is not listed here, so a new row gets whatever the table supplies for that column.
    /// </summary>
    private const string CreateSql = @"INSERT INTO `channel` (`name`, `ip`, `port`, `lower3rdSegmentDelay`, `online`, `hubID`, `timeAdjust`) VALUES (@name, @ip, @port, @lower3rdSD, @online, @hubId, @timeAdjust);";
    /// <summary>
    /// Flag-only statement that UpdateChannel uses whenever the stored or the incoming channel is
    /// disabled. All other columns keep their stored values.
    /// </summary>
    private const string DisableSql = @"UPDATE `channel` SET `deleted`=@deleted WHERE `id`=@id;";
    /// <summary>
    /// Full field update. It leaves `online` and `deleted` alone because each of those has its own
    /// statement.
    /// </summary>
    private const string UpdateSql = @"UPDATE `channel` SET `name`=@name, `ip`=@ip, `port`=@port, `lower3rdSegmentDelay`=@lower3rdSD, `hubID`=@hubId, `timeAdjust` = @timeAdjust WHERE `id`=@id;";

    /// <summary>
    /// Used by UpdateChannelStatus to change only the online flag.
    /// </summary>
    private const string OnlineSql = @"UPDATE `channel` SET `online`=@online WHERE `id`=@id;";

    /// <summary>
    /// Returns SQL text for a drop-down and does not run it. The text lists non-deleted channels
    /// ordered by name and filters to the current user's hub unless that hub is HubDAO.AllHubsId.
    /// For hub 3 the text ends with `hubID`=3 ORDER BY `name`.
    /// </summary>
    public static string DropDownChannelSQL
    {
      get
      {
        if (FlowUser.CurrentUserHubId == HubDAO.AllHubsId)
          return ("SELECT `id`, `name` FROM `channel` WHERE `deleted`=0 ORDER BY `name`");
        else
          return String.Format("SELECT `id`, `name` FROM `channel` WHERE `deleted`=0 AND `hubID`={0} ORDER BY `name`", FlowUser.CurrentUserHubId);
      }
    }

    /// <summary>
    /// Same as DropDownChannelSQL, but limited to channels whose collision flag is 1, the flag that
    /// UpdateChannelCollision sets.
    /// </summary>
    public static string DropDownChannelCollisionSQL
    {
      get
      {
        if (FlowUser.CurrentUserHubId == HubDAO.AllHubsId)
          return ("SELECT `id`, `name` FROM `channel` WHERE `deleted`=0 AND collision=1 ORDER BY `name`");
        else
          return String.Format("SELECT `id`, `name` FROM `channel` WHERE `deleted`=0 AND collision=1 AND `hubID`={0} ORDER BY `name`", FlowUser.CurrentUserHubId);
      }
    }

    /// <summary>
    /// Query the count of Channel records
    /// </summary>
    /// <param name="enabled">If true, count enabled, else count disabled channels</param>
    /// <returns>Count of Channel records</returns>
    public uint GetChannelCount(bool enabled = true)
    {
      // disabled channels have the boolean deleted=1
      string commandText = string.Format("SELECT COUNT(*) FROM `channel` WHERE `deleted` = {0};", (enabled == true ? 0 : 1));

      // The scalar goes through GetNullableValue with 0 as the fallback before conversion, so a
      // null result counts as 0. With enabled=false the query counts rows with deleted=1 instead.
      uint rowCount = Convert.ToUInt32(FlowFunctions.GetNullableValue(RunScalarCommand(new MySqlCommand(commandText)), 0));

      return rowCount;
    }

    /// <summary>
    /// Used by AddChannel and UpdateChannel. With the prefix "Add channel failed." and a limit of
    /// 10, the message says the enabled limit of 10 is already met. ChannelLimit is read again when
    /// the message is built.
    /// </summary>
    private ChannelLimitException GetLimitException(string prefixText)
    {
      return new ChannelLimitException(string.Format(
        "{0} The enabled channel limit of {1} is already met. You must remove or disable a channel first.", 
        prefixText, ChannelLimit));
    }

    /// <summary>
    /// Boolean property for determining if the channel limit on the license is exceeded
    /// </summary>
    public bool IsLimitExceeded
    {
      // Uses strictly greater than. With a limit of 5 and 5 enabled channels this is false, so
      // EnforceChannelLimit changes nothing, while IsLimitMet is true and blocks adding or
      // restoring a channel. When the limit is off, && short-circuits and no count query runs.
      get { return IsChannelLimitEnabled && GetChannelCount() > ChannelLimit; }
    }

    /// <summary>
    /// Boolean property for determining if the channel limit on the license is met
    /// </summary>
    public bool IsLimitMet
    {
      get { return IsChannelLimitEnabled && GetChannelCount() >= ChannelLimit; }
    }

    /// <summary>
    /// Boolean property for determining if the channel limit on the license is enabled
    /// </summary>
    public static bool IsChannelLimitEnabled
    {
      get
      {
        // A new Serial is created on every read, so each access goes through it again instead of
        // keeping a cached value.
        Serial serial = new Serial();
        return serial.IsChannelLimit;
      }
    }

    /// <summary>
    /// Assigns the number of allowed channels on the license
    /// </summary>
    public static uint ChannelLimit
    {
      get
      {
        Serial serial = new Serial();
        return serial.SupportedChannels;
      }
    }

    /// <summary>
    /// Contains a string of the number of channels available
    /// or a string that channels are unlimited
    /// This used for the channel manager display
    /// </summary>
    public static string ChannelLimitDisplay
    {
      get
      {
        // Shows the number, for example "25", only while the limit is enabled.
        return (IsChannelLimitEnabled ? ChannelLimit.ToString() : "unlimited");
      }
    }

    /// <summary>
    /// Contains the number of channels currently used in the configuration
    /// </summary>
    public static uint ChannelsUsed
    {
      get
      {
        // The property is static, so it creates a new DAO and counts enabled channels across all
        // hubs.
        ChannelDAO channelDAO = new ChannelDAO();
        return channelDAO.GetChannelCount();
      }
    }

    /// <summary>
    /// Disables excessive channels if the number of enabled channels outnumbers the license limit
    /// </summary>
    public void EnforceChannelLimit()
    {
      // Runs only when the number of enabled channels is above the limit. A count exactly at the
      // limit leaves every channel as it is.
      if (IsLimitExceeded)
      {
        // get the ID of the last enabled channel bound by the license limit
        string commandText = string.Format("SELECT MAX(l.`ID`) FROM (SELECT `ID` FROM `channel` WHERE `deleted` = 0 ORDER BY `ID` LIMIT {0}) l", ChannelLimit);

        // disable all Channels beyond the limit
        string sql = "UPDATE `channel` SET `deleted` = 1 WHERE `ID` > @maxId;";

        using (MySqlConnection conn = GetMySQLConnection())
        {
          conn.Open();

          using (MySqlTransaction tr = conn.BeginTransaction())
          {
            using (MySqlCommand reader = new MySqlCommand(commandText, conn))
            {
              // Example: with a limit of 3 and enabled IDs 2, 5, 7 and 9, the inner query keeps
              // the three lowest IDs (2, 5, 7) and MAX gives 7. The update then flags every row
              // with ID above 7, so channel 9 is disabled and the oldest channels stay. A null MAX
              // becomes 0.
              uint maxId = Convert.ToUInt32(FlowFunctions.GetNullableValue(reader.ExecuteScalar(), 0));

              // The same command object runs both statements. The scalar must run first because
              // its result is bound as @maxId.
              reader.CommandText = sql;
              reader.Parameters.AddWithValue("maxId", maxId);
              reader.ExecuteNonQuery();
            }

            // Commits the transaction opened on this connection once both statements have run.
            tr.Commit();
          }
        }
      }
    }

	/// <summary>
    /// Query for the List of Channel available
    /// </summary>
    /// <param name="hubId">Hub ID for the list of channels</param>
    /// <returns></returns>
    public List<Channel> GetChannelList(int hubId)
    {
      // 0 selects rows with deleted=0. Passing HubDAO.AllHubsId as hubId drops the hub filter.
      return _GetChannels(0, hubId);
    }

    /// <summary>
    /// Query for the List of Deleted Channel(s) available
    /// </summary>
    /// <param name="hubId">Hub ID for the list of channels</param>
    /// <returns></returns>
    public List<Channel> GetDelChannelList(int hubId)
    {
      // 1 selects disabled channels, which UpdateChannel can restore.
      return _GetChannels(1, hubId);
    }

	/// <summary>
	/// Logs an invalid id together with the current stack trace but does not throw. Callers carry
	/// on unless they return on their own, as UpdateChannelCollision does.
	/// </summary>
	private void ReportBadId(int channelId, string codeLocation)
    {
      Exception e = new Exception(string.Format("Invalid channel id ({0}) in {1}.", channelId, codeLocation));
      ReportError(e, Environment.StackTrace);
    }

    /// <summary>
    /// Add the Channel to the data tables
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public int AddChannel(Channel c)
    {
      // Checked before any database work. Once enabled channels reach the limit, an add is
      // refused; for example, a limit of 10 with 10 enabled channels throws ChannelLimitException.
      if (IsLimitMet)
        throw GetLimitException("Add channel failed.");

      int alreadyExistsFlag = 0;
      try
      {
        using (MySqlConnection conn = GetMySQLConnection())
        {
          conn.Open();

          // The name check and the insert share one command, so @id and @name stay bound.
          // CreateSql reuses @name and does not refer to @id.
          using (MySqlCommand cmd = new MySqlCommand(CheckNameSql, conn))
          {
            cmd.Parameters.AddWithValue("id", 0);
            cmd.Parameters.AddWithValue("name", c.Name);

            // A nonzero count skips the insert. That outcome is handled after the try block.
            alreadyExistsFlag = Convert.ToInt32(cmd.ExecuteScalar());

            if (alreadyExistsFlag == 0)
            {
              cmd.CommandText = CreateSql;
              cmd.Parameters.AddWithValue("ip", c.IPAddress);
              cmd.Parameters.AddWithValue("port", c.Port);
              cmd.Parameters.AddWithValue("lower3rdSD", c.Lower3rdSegmentDelay);
              cmd.Parameters.AddWithValue("online", (c.Online ? 1 : 0));
              cmd.Parameters.AddWithValue("timeAdjust", c.TimeAdjust);

              // The hub id is bound through SetNullableParameter with 0 as its last argument, not
              // through AddWithValue.
              SetNullableParameter(cmd, "hubId", c.HubId, 0);

              // Anything other than exactly one inserted row is treated as a failure, and the
              // catch below turns it into a RecordedException.
              if (cmd.ExecuteNonQuery() != 1)
                throw new Exception(string.Format("Failed creating the channel record for {0}.", c.Name));

              // The id obtained from the command is stored on c and is also what the method
              // returns.
              c.Id = GetAssignedId(cmd);
            }
          }
        }
      }
      catch (Exception e)
      {
        // Every exception inside the try, including the row-count check, is logged with the
        // encoded insert statement and replaced by a generic RecordedException.
        ReportError(e, HttpUtility.HtmlEncode(CreateSql));
        throw new RecordedException(string.Format("Failed creating the channel record for {0}. See error log for more information.", c.Name));
      }
      // if the record was not previously found
      if (alreadyExistsFlag == 0)
      {
        // Get join data 
        if (String.IsNullOrEmpty(c.HubName))
        {
          // The hub name is needed only for the audit text, so it is looked up only when the
          // caller left it empty.
          HubDAO dao = new HubDAO();
          c.HubName = dao.GetHubName(c.HubId);
        }

        AddAuditItem(GetUserId(), AuditHelper.AuditType.INS,
                      String.Format("added the {0} channel in {4} with IP Address: {1}:{2} Snipe Segment Delay: {3}",
                                      ApplyBold(c.Name), ApplyBold(c.IPAddress), ApplyBold(c.Port), ApplyBold(c.Lower3rdSegmentDelay), ApplyBold(c.HubName)));
      }
      else
      {
        // For a duplicate name, the stored channel is reloaded by name so the message can tell a
        // disabled channel, which can be restored, from an active one. Both exceptions are thrown
        // outside the try, so the generic RecordedException does not replace them.
        c = GetChannel(c.Name);

        if (c.Deleted == true)
        {
          throw new Exception(string.Format("A channel with the name {0} was deleted. You can choose a new name for this channel or cancel and then use the restore feature to recover it.", c.Name));
        }
        else
          throw new Exception(string.Format("A channel with the name {0} already exists.", c.Name));
      }
      // Reached only after a successful insert, so this is the new row's id.
      return c.Id;
    }

    /// <summary>
    /// Loads the stored row first. Comparing that row with c decides which statement runs, whether
    /// the limit check applies and which audit entries are written.
    /// </summary>
    public bool UpdateChannel(Channel c)
    {
      Channel original = GetChannel(c.Id);
      bool updated = false;

      int alreadyExistsFlag = 0;
      // Stored false with incoming true is a disable, and the reverse is a restore. When both
      // flags are equal, the call is neither.
      bool isDisabling = c.Deleted && !original.Deleted;
      bool isRestoring = !c.Deleted && original.Deleted;
      // Only a restore is checked against the limit, because it returns a channel to deleted=0.
      // Edits and disables never are.
      if (isRestoring && IsLimitMet)
        throw GetLimitException("Restore channel failed.");

      // When either side is disabled, only the flag is written. Field edits made together with a
      // disable or restore, or made on a channel that stays disabled, are not stored.
      string sql = (c.Deleted || original.Deleted) ? DisableSql : UpdateSql;

      try
      {
        using (MySqlConnection conn = GetMySQLConnection())
        {
          conn.Open();

          // @id is the channel's own id, so its current name does not count as a clash. The name
          // check runs for flag-only updates as well.
          using (MySqlCommand cmd = new MySqlCommand(CheckNameSql, conn))
          {
            cmd.Parameters.AddWithValue("id", c.Id);
            cmd.Parameters.AddWithValue("name", c.Name);

            alreadyExistsFlag = Convert.ToInt32(cmd.ExecuteScalar());

            if (alreadyExistsFlag == 0)
            {
              cmd.CommandText = sql;

              // DisableSql binds only @deleted. Field edits bind the remaining columns, and
              // @name and @id are already bound from the check.
              if (sql == DisableSql)
              {
                cmd.Parameters.AddWithValue("deleted", (c.Deleted ? 1 : 0));
              }
              else
              {
                cmd.Parameters.AddWithValue("ip", c.IPAddress);
                cmd.Parameters.AddWithValue("port", c.Port);
                cmd.Parameters.AddWithValue("lower3rdSD", c.Lower3rdSegmentDelay);
                cmd.Parameters.AddWithValue("timeAdjust", c.TimeAdjust);

                SetNullableParameter(cmd, "hubId", c.HubId, 0);
              }

              // Anything other than one affected row goes to the catch below as a failure.
              if (cmd.ExecuteNonQuery() != 1)
                throw new Exception(string.Format("Failed {2} the channel record for {0} (id={1}).", c.Name, c.Id, (c.Deleted ? "disabling" : "updating")));

              updated = true;
            }
          }
        }
      }
      catch (Exception e)
      {
        ReportError(e, HttpUtility.HtmlEncode(sql));
        // The verb in the message follows c.Deleted, so a failed restore is described as
        // "updating".
        throw new RecordedException(string.Format("Failed {2} the channel record for {0} (id={1}).", c.Name, c.Id, (c.Deleted ? "disabling" : "updating")));
      }

      // Audit entries are written only after the statement succeeded. A name clash throws at the
      // end instead.
      if (alreadyExistsFlag == 0)
      {
        if (isDisabling)
        {
          // Uses the stored name, because a disable does not write the incoming name.
          AddAuditItem(GetUserId(), AuditHelper.AuditType.DEL, String.Format("disabled the {0} channel", ApplyBold(original.Name)));
        }
        else if (isRestoring)
        {
          AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, String.Format("restored the {0} channel", ApplyBold(original.Name)));
        }
        else
        {
          // In a plain edit, each changed field gets its own audit entry. An update that changes
          // nothing writes no entry but still returns true.
          if (c.Name != original.Name)
            AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, String.Format("changed the Name of the channel from {0} to {1}", ApplyBold(original.Name), ApplyBold(c.Name)));

          if (c.IPAddress != original.IPAddress)
            AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, String.Format("changed the IP Address of the {0} channel from {1} to {2}", ApplyBold(c.Name), ApplyBold(original.IPAddress), ApplyBold(c.IPAddress)));

          if (c.Port != original.Port)
            AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, String.Format("changed the port of the {0} channel from {1} to {2}", ApplyBold(c.Name), ApplyBold(original.Port), ApplyBold(c.Port)));

          if (c.Lower3rdSegmentDelay != original.Lower3rdSegmentDelay)
            AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, String.Format("changed the Snipe Segment Delay of the {0} channel from {1} to {2}", ApplyBold(c.Name), ApplyBold(original.Lower3rdSegmentDelay), ApplyBold(c.Lower3rdSegmentDelay)));
     
          if (c.HubId != original.HubId)
          {
            // Missing hub names on either side are filled from HubDAO only for the audit text.
            HubDAO dao = new HubDAO();
            if (String.IsNullOrEmpty(c.HubName))
            {
              c.HubName = dao.GetHubName(c.HubId);
            }
            if (String.IsNullOrEmpty(original.HubName))
            {
              original.HubName = dao.GetHubName(original.HubId);
            }
            AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, String.Format("changed the Content Group of the {0} channel from {1} to {2}", ApplyBold(c.Name), ApplyBold(original.HubName), ApplyBold(c.HubName)));
          }

          // If the value actually changed
          if (c.TimeAdjust != original.TimeAdjust)
          {
            // A null TimeAdjustString shows as (none) on either side.
            AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, String.Format("changed the time adjustment of the {0} channel from {1} to {2}",
                         ApplyBold(c.Name), ApplyBold(original.TimeAdjustString ?? "(none)"), ApplyBold(c.TimeAdjustString ?? "(none)")));
          }
        }
      }
      else
      {
          // Thrown outside the try, so the caller receives this message itself.
          throw new Exception(string.Format("A channel with the name {0} already exists.", c.Name));
      }

      return updated;
    }

    /// <summary>
    /// Sets channel to deleted = 1 in the Channel Table for the channel(s) being disabled (removed)
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public bool DisableChannel(Channel c)
    {
      // When c.IsNew is true, nothing is written and the call reports success.
      if (c.IsNew) // special case: we're cancelling a channel add
        return true;

      // Disabling is an UpdateChannel call with the flag set, so it goes through the name check,
      // DisableSql and the disable audit entry.
      c.Deleted = true;
      return UpdateChannel(c);
    }

    /// <summary>
    /// Removed the Channel from the data tables
    /// </summary>
    public void DeleteChannel(Channel c)
    {
      // This section has the sql for channel, master_collision, 
      // master_schedule, switcher, program_schedule, next, lower3rd, bumper, bug.  
      // Just add a new sql string "sql = string.Concat(sql, 'the new sql here')
      // and the sql statement will be added to the delete command. If the 
      // table name is changed, channel, collision, schedule may want to be changed
      var sql = @"DELETE FROM `channel` WHERE `id` = @id;";
      // Statements run in three batches that all use the same @id: collision and schedule rows
      // first, then the per-channel rows in switcherextrasql, and the channel row last. The commit
      // comes only after the third batch.
      var extrasql = @"DELETE FROM `master_collision` WHERE `channelId` = @id; DELETE FROM `master_schedule` WHERE `resourceChannel` = @id;";
      var switcherextrasql = @"
    DELETE FROM `switcher` WHERE `channelID` = @id;
    DELETE FROM `program_schedule` WHERE `channelID` = @id;
    DELETE FROM `next` WHERE `channelID` = @id;
    DELETE FROM `lower3rd` WHERE `channelID` = @id;
    DELETE FROM `bumper` WHERE `channelID` = @id;
    DELETE FROM `bug` WHERE `channelID` = @id;
";
      var fullsql = extrasql;

      try
      {
        using (MySqlConnection conn = GetMySQLConnection())
        {
          conn.Open();

          using (MySqlTransaction tr = conn.BeginTransaction())
          {
            using (MySqlCommand cmd = new MySqlCommand(fullsql, conn))
            {
              cmd.Parameters.AddWithValue("id", c.Id);
              cmd.ExecuteNonQuery();
              // fullsql follows whichever batch the command currently holds.
              cmd.CommandText = fullsql = switcherextrasql;
              cmd.ExecuteNonQuery();
              cmd.CommandText = fullsql = sql;
              cmd.ExecuteNonQuery();
              tr.Commit();
            }
          }
        }
      }
      catch (Exception e)
      {
        // A failure in any of the three batches is logged with the channel statement and rethrown.
        // The audit entry is written only when all batches succeed.
        ReportError(e, HttpUtility.HtmlEncode(sql));
        throw new RecordedException(string.Format("Failed permananently removing the channel record for {0} (id={1}).", c.Name, c.Id));
      }

      AddAuditItem(GetUserId(), AuditHelper.AuditType.DEL, String.Format("permanently removed the {0} channel", ApplyBold(c.Name)));
    }

    /// <summary>
    /// Gets an object containing all the information for that particular Channel
    /// given a Channel ID
    /// </summary>
    /// <param name="channelId"></param>
    /// <returns></returns>
    public Channel GetChannel(int channelId)
    {
      // An invalid id is logged, but the lookup still runs.
      if (!IsChannelIdValid(channelId))
        ReportBadId(channelId, "GetChannel");

      Channel c = null;
      try
      {
        // _LoadChannel catches its own errors and returns null, so null here means either no row
        // or a failure that has already been logged.
        c = _LoadChannel(channelId);
      }
      catch (NullReferenceException ex)
      {
        ReportError(ex, "GetChannel - Null reference while finding channel details.");
      }

      return c;
    }

    /// <summary>
    /// Gets the Channel with the given name
    /// </summary>
    /// <param name="channelName"></param>
    /// <returns></returns>
    public Channel GetChannel(string channelName)
    {
      // Compares the name with = and no LOWER call. The column order matches _LoadChannel and
      // differs from _GetChannels.
      const string sql = @"SELECT c.`id`, c.`name`, c.`ip`, c.`lower3rdSegmentDelay`, c.`online`, c.`deleted`, c.`hubID`, c.`collision`, c.`graphicsNeedUpdating`, c.`port`, c.`timeAdjust`, h.`hub_name` FROM `channel` c LEFT OUTER JOIN sr_users_hub h ON c.`hubID` = h.`ID` WHERE c.`name` = @channelName;";
      Channel c = null;

      try
      {
        using (MySqlConnection conn = GetMySQLConnection())
        {
          conn.Open();

          using (MySqlCommand cmd = new MySqlCommand(sql, conn))
          {
            cmd.Parameters.AddWithValue("channelName", channelName);

            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
              // Only the first matching row is read.
              if (reader.Read())
              {
                c = new Channel();
                c.Id = reader.GetInt32(0);
                c.Name = GetNullableString(reader, 1, "");
                c.IPAddress = reader.GetString(2);
                c.Lower3rdSegmentDelay = reader.GetInt32(3);
                c.Online = reader.GetInt32(4) == 1;
                c.Deleted = reader.GetInt32(5) == 1;
                // A null hubID maps to HubDAO.AllHubsId, and a missing hub name maps to
                // PickHubLocation.
                c.HubId = GetNullableInt(reader, 6, HubDAO.AllHubsId);
                c.Collision = reader.GetBoolean(7);
                c.GraphicUpdateAvailable = reader.GetBoolean(8);
                c.Port = reader.GetInt32(9);
                c.TimeAdjust = GetNullableTimeSpan(reader, 10);
                c.HubName = GetNullableString(reader, 11, PickHubLocation);
              }
            }
          }
        }
      }
      catch (NullReferenceException ex)
      {
        ReportError(ex, "GetChannel by name - null reference while retrieving channel details from DB.");
      }
      catch (Exception e)
      {
        // Errors are logged and not rethrown, so the method returns null.
        ReportError(e, HttpUtility.HtmlEncode(sql));
      }

      return c;
    }

    public bool IsChannelIdValid(int channelId)
    {
      // Only positive ids pass this check.
      return channelId > 0;
    }

    /// <summary>
    /// Returns the name of the Channel given its ID
    /// </summary>
    /// <param name="channelId">Id of the Channel whose name is of interest</param>
    /// <returns>Name of the Channel for the given ID</returns>
    public string GetChannelName(int channelId)
    {
      // When no channel is found, the name comes from a new Channel, so the lookup does not
      // dereference null.
      Channel c = GetChannel(channelId) ?? new Channel();
      return c.Name;
    }

    /// <summary>
    /// Returns the name of the Channel given its ID
    /// </summary>
    /// <param name="channelId">Id of the Channel whose name is of interest</param>
    /// <returns>Name of the Channel for the given ID</returns>
    public string GetChannelName(string channelId)
    {
      var name = string.Empty;
      int id;
      // Text that is not a number, such as "abc", returns an empty string without a query.
      if (int.TryParse(channelId, out id))
      {
        name = GetChannelName(id);
      }
      return name;
    }

    /// <summary>
    /// Toggles the Online/Offline flag for a Channel
    /// </summary>
    /// <param name="channelId"></param>
    /// <param name="online"></param>
    /// <returns></returns>
    public bool UpdateChannelStatus(int channelId, bool online)
    {
      // An invalid id is reported, but the update is still attempted. If no row has that id, the
      // row-count check fails and a RecordedException follows.
      if (!IsChannelIdValid(channelId))
        ReportBadId(channelId, "UpdateChannelStatus");

      bool updated = false;
      string sql = OnlineSql;

      try
      {
        using (MySqlConnection conn = GetMySQLConnection())
        {
          conn.Open();

          using (MySqlCommand cmd = new MySqlCommand(sql, conn))
          {
            cmd.Parameters.AddWithValue("@id", channelId);
            cmd.Parameters.AddWithValue("@online", (online ? 1 : 0));

            if (cmd.ExecuteNonQuery() != 1)
              throw new Exception(string.Format("Failed bringing the channel record {0} (id={1}).", (online ? "online" : "offline"), channelId));

            updated = true;
          }
        }
      }
      catch (Exception e)
      {
        ReportError(e, HttpUtility.HtmlEncode(sql));
        throw new RecordedException("An error occured while changing the status of the channel. Details have been added to the error report.");
      }

      // The audit entry reads the name again by id, after the update and outside the try.
      AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD, String.Format("changed status of the {0} channel to {1}", ApplyBold(GetChannelName(channelId)), ApplyBold((online ? "ONLINE" : "OFFLINE"))));

      return updated;
    }

    /// <summary>
    /// Toggles the Collision flag for a Channel
    /// </summary>
    /// <param name="channelId"></param>
    /// <param name="collided"></param>
    public bool UpdateChannelCollision(int channelId, bool collided)
    {
      // Unlike the other callers, an invalid id here returns false at once.
      if (!IsChannelIdValid(channelId))
      {
        ReportBadId(channelId, "UpdateChannelCollision");
        return false;
      }

      bool updated = false;
      Channel original = null;

      try
      {
        original = GetChannel(channelId);
        if (original == null)
          return false;
      }
      catch (NullReferenceException ex)
      {
        ReportError(ex, "UpdateChannelCollision - Null reference while loading channel details.");
        return false;
      }

      if (!IsChannelIdValid(original.Id))
        ReportBadId(channelId, "UpdateChannelCollision - after loading channel details.");

      try
      {
        // When nothing would change, it returns true without a write or an audit entry.
        if (original.Collision == collided)
          // ignore no-change updates
          return true;
      }
      catch (NullReferenceException ex)
      {
        ReportError(ex, "UpdateChannelCollision - Null reference while verifying channel details.");
        return false;
      }

      const string cmdTxt = "UPDATE `channel` SET `collision`=@collided WHERE `id`=@id;";

      try
      {
        using (MySqlConnection conn = GetMySQLConnection())
        {
          using (MySqlCommand cmd = new MySqlCommand(cmdTxt, conn))
          {
            cmd.Parameters.AddWithValue("@id", channelId);
            cmd.Parameters.AddWithValue("@collided", (collided ? 1 : 0));

            // The connection opens after the parameters are bound. Nothing runs until
            // ExecuteNonQuery, so this order works.
            conn.Open();

            if (cmd.ExecuteNonQuery() != 1)
              throw new Exception(string.Format("Failed setting the {0} channel collision flag to {1}", original.Name, (collided ? "TRUE" : "FALSE")));
          }
        }

        // Reached only when exactly one row changed. A failed update is logged rather than thrown
        // and leaves updated false.
        updated = true;
        original.Collision = collided;
      }
      catch (NullReferenceException ex)
      {
        ReportError(ex, "UpdateChannelCollision - Null reference while executing update in DB.");
      }
      catch (Exception e)
      {
        ReportError(e, HttpUtility.HtmlEncode(cmdTxt));
      }

      // Proceed even if the update didn't work out, just to provide more data for debugging
      try
      {
        // Audit entries are written even when the update failed, so only the return value tells
        // whether the flag was stored.
        if (collided)
        {
          AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD,
            String.Format("new scheduling collision found for the {0} channel", ApplyBold(original.Name)));
        }
        else
        {
          AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD,
            String.Format("resolved all the current scheduling collisions on the {0} channel", ApplyBold(original.Name)));
        }
      }
      catch (NullReferenceException ex)
      {
        ReportError(ex, "UpdateChannelCollision - Null reference while entering update audits in DB.");
      }

      return updated;
    }

    /// <summary>
    /// Loads value in the prefs table
    /// </summary>
    public static int DefaultLower3rdSegmentDelay
    {
      get
      {
        // A new preferences object is created on each read, so every access reads the stored value
        // again.
        Common.Preferences preferences = new TalmeviaPreferences(false);
        return preferences.PreferenceKeyInt(SnipeSegmentDelayKey);
      }
    }

    /// <summary>
    /// Updates value in the prefs table
    /// </summary>
    /// <param name="delay"></param>
    public void UpdateDefaultLower3rdSegmentDelay(int delay)
    {
      // The old value is read before the write so the audit entry can show the change, for example
      // from 5 to 8.
      var oldDelay = DefaultLower3rdSegmentDelay;
      Common.Preferences preferences = new TalmeviaPreferences(false);
      preferences.UpdatePreferenceKey(SnipeSegmentDelayKey, delay);

      AddAuditItem(GetUserId(), AuditHelper.AuditType.UPD,
        String.Format("change the default snipe segment delay from {0} to {1}", ApplyBold(oldDelay), ApplyBold(delay)));
    }

    private List<Channel> _GetChannels(int deleted, int hubId)
    {
      List<Channel> channelList = new List<Channel>();
      // Joins BaseDAO.sAND with the condition. For hubId 4 the clause is sAND followed by
      // (c.`hubID` = 4), and it is cleared below for all hubs.
      var hubIdClause = string.Format("{1} ({2}.`hubID` = {0})", hubId, BaseDAO.sAND, "c");

      using (MySqlCommand command = new MySqlCommand())
      {
        // remove hub specific clause if reading for all hubs
        if (hubId == HubDAO.AllHubsId)
          hubIdClause = "";

        // The column order differs from _LoadChannel: hubID is at 5, collision at 6 and deleted at
        // 7, and the reader indexes below follow this order.
        string commandText = string.Format("SELECT c.`id`, c.`name`, c.`ip`, c.`lower3rdSegmentDelay`, c.`online`, c.`hubID`, c.`collision`, c.`deleted`, c.`graphicsNeedUpdating`, c.`port`, c.`timeAdjust`, h.`hub_name` FROM `channel` c LEFT OUTER JOIN sr_users_hub h ON c.`hubID` = h.`ID` WHERE c.`deleted`={0} {1} ORDER BY `name`", deleted, hubIdClause);
        
        command.CommandText = commandText;

        try
        {
          // Uses a connection from QuickDataHelper for the FlowConnection name, not
          // GetMySQLConnection.
          using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
          {
            command.Connection = conn;
            conn.Open();

            using (MySqlDataReader reader = command.ExecuteReader())
            {
              while (reader.Read())
              {
                  // The constructor takes the id, name, IP, segment delay and online flag. The
                  // remaining fields are set afterwards.
                  Channel c = new Channel(reader.GetInt32(0), GetNullableString(reader
                  , 1), reader.GetString(2), reader.GetInt32(3), reader.GetInt32(4) == 1);
                c.HubId = GetNullableInt(reader, 5, HubDAO.AllHubsId);
                c.Collision = reader.GetBoolean(6);
                c.Deleted = reader.GetBoolean(7);
                c.GraphicUpdateAvailable = reader.GetBoolean(8);
                c.Port = reader.GetInt32(9);
                c.TimeAdjust = GetNullableTimeSpan(reader, 10);
                c.HubName = GetNullableString(reader, 11, PickHubLocation);

                channelList.Add(c);
              }
            }

            conn.Close();
          }

        }
        catch (Exception e)
        {
          ReportError(e, HttpUtility.HtmlEncode(commandText));
          // Unlike the single-channel loaders, list failures are rethrown, so callers get an
          // exception instead of a list.
          throw new RecordedException("An error occurred while retrieving the channel list. Details will be added to the error report.");
        }
      }

      return channelList;
    }

    private Channel _LoadChannel(int channelId)
    {
      // Same columns and order as GetChannel by name, matched on id instead.
      const string sql = @"SELECT c.`id`, c.`name`, c.`ip`, c.`lower3rdSegmentDelay`, c.`online`, c.`deleted`, c.`hubID`, c.`collision`, c.`graphicsNeedUpdating`, c.`port`, c.`timeAdjust`, h.`hub_name` FROM `channel` c LEFT OUTER JOIN sr_users_hub h ON c.`hubID` = h.`ID` WHERE c.`id` = @id;";
      Channel c = null;

      try
      {
        using (MySqlConnection conn = GetMySQLConnection())
        {
          conn.Open();

          using (MySqlCommand cmd = new MySqlCommand(sql, conn))
          {
            cmd.Parameters.AddWithValue("id", channelId);

            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
              if (reader.Read())
              {
                c = new Channel();
                c.Id = reader.GetInt32(0);
                c.Name = GetNullableString(reader, 1, "");
                c.IPAddress = reader.GetString(2);
                c.Lower3rdSegmentDelay = reader.GetInt32(3);
                c.Online = reader.GetInt32(4) == 1;
                c.Deleted = reader.GetInt32(5) == 1;
                c.HubId = GetNullableInt(reader, 6, HubDAO.AllHubsId);
                c.Collision = reader.GetBoolean(7);
                c.GraphicUpdateAvailable = reader.GetBoolean(8);
                c.Port = reader.GetInt32(9);
                c.TimeAdjust = GetNullableTimeSpan(reader, 10);
                c.HubName = GetNullableString(reader, 11, PickHubLocation);
              }
            }
          }
        }
      }
      catch (NullReferenceException ex)
      {
        // Both catch blocks log and fall through to return null, which GetChannel(int) passes on
        // to its callers.
        ReportError(ex, "_LoadChannel - Null reference while retrieving channel details from DB.");
      }
      catch (Exception e)
      {
        ReportError(e, HttpUtility.HtmlEncode(sql));
      }

      return c;
    }
  }
}
