/*
 * Builds and runs report queries, returning the results as DataTables. RunReport dispatches on the
 * report type to the audit, error or as-run query, and RunHelpReport sends help reports to
 * getHelpData. The query builders start from a base SELECT, append parameterized filter clauses
 * and a newest-first ORDER BY, then hand the command to RunCommand. Results are also stored on
 * report.Data. The security-group help report pivots its flat token-per-group rows into a crosstab
 * and rebuilds report.Columns to match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using MySql.Data.MySqlClient;
using Flow.Common;

namespace Flow.Data
{
    /// <summary>
    /// FlowReportDAO is used to run FlowReports
    /// </summary>
    public class FlowReportDAO : BaseDAO
    {
        /// <summary>
        /// Every token is paired with every group (the {0} slot can narrow the groups), then
        /// right-joined to the user token settings so each pair appears once, with enabled 0 where
        /// no setting row exists. The ORDER BY groups rows by group and then token, which the
        /// crosstab pivot depends on.
        /// </summary>
        private const string HELP_SGA_SQL = @"SELECT 
  l.tok_name token_name, 
  l.tok_description token_desc, 
  l.tok_group group_name, 
  grp_description group_desc,
  CASE WHEN ut.tok_enabled IS NULL THEN 0 ELSE ut.tok_enabled END enabled
FROM sr_users_security_tokens ut 
RIGHT OUTER JOIN 
	(SELECT st.tok_name, 
		st.tok_description, 
		st.display_order tok_display_order,
		g.display_order grp_display_order,
		g.grp_groupname tok_group,
		g.grp_description 
	FROM sr_security_tokens st, sr_users_groups g {0}) l
  ON l.tok_name = ut.tok_name
 AND l.tok_group = ut.tok_group
 ORDER BY 
   l.grp_display_order, 
   l.tok_group, 
   l.tok_display_order,
   l.tok_name";

        /// <summary>
        /// A userId of 0 tells getAuditData to skip the per-user filter.
        /// </summary>
        public DataTable RunReport(FlowReport report, DateTime startDate, DateTime endDate)
        {
            return RunReport(report, startDate, endDate, 0);
        }

        public DataTable RunReport(FlowReport report, DateTime startDate, DateTime endDate, int userId)
        {
            // Keyword is null on all three calls, so no LIKE filter is added; an unknown report
            // type yields an empty table.
            switch (report.ReportType)
            {
                case "AUD":
                    report.Data = getAuditData(report.ReportSubType, startDate, endDate, userId, null);
                    break;
                case "ERR":
                    report.Data = getErrData(report.ReportSubType, startDate, endDate, null);
                    break;
                case "ASRUN":
                    report.Data = getAsRunData(report.ReportSubType, startDate, endDate, null);
                    break;
                default:
                    report.Data = new DataTable();
                    break;
            }
            return report.Data;
        }

        public DataTable RunHelpReport(FlowReport report, string keyWord)
        {
            // Only HELP reports produce data; any other type gets an empty table.
            switch (report.ReportType)
            {
                case "HELP":
                    report.Data = getHelpData(report, keyWord);
                    break;
                default:
                    report.Data = new DataTable();
                    break;
            }
            return report.Data;
        }

        public DataTable getAuditData(string subType, DateTime startDateIn, DateTime endDateIn, int userId, string keyWord)
        {
            StringBuilder strSQL = new StringBuilder(4);

            MySqlCommand myCommand = new MySqlCommand();

            // The join to cu keeps only audit rows whose user shares the current user's hub; a
            // current user with a null hub sees everything. If the current user id matches no
            // sr_users row, the inner join returns nothing.
            strSQL.Append(
                @"SELECT a.aud_date recDate, a.aud_type recType, u.usr_username userName, a.aud_event audEvent, a.ID recId 
                FROM sr_audit a 
                LEFT JOIN sr_users u ON a.aud_user = u.ID 
                JOIN sr_users cu ON cu.`ID` = @currentUserId AND (cu.`usr_hub` IS NULL OR u.`usr_hub` = cu.`usr_hub`)
                WHERE a.aud_date >= @startDate AND a.aud_date <= @endDate ");

            myCommand.Parameters.AddWithValue("@startDate", startDateIn);
            myCommand.Parameters.AddWithValue("@endDate", endDateIn);
            // UserId returns the explicitly set value if there is one, otherwise the session's
            // uID.
            myCommand.Parameters.AddWithValue("currentUserId", UserId);

            // A subType of "AUD" means all audit types; anything else is uppercased and matched
            // exactly, so "login" filters on "LOGIN". A null subType throws here.
            subType = subType.ToUpper();
            if (subType != "AUD")
            {
                strSQL.Append(" AND a.aud_type = @audType ");
                myCommand.Parameters.AddWithValue("@audType", subType);
            }

            // Zero or a negative id leaves the audit rows for all users.
            if (userId > 0)
            {
                strSQL.Append(" AND a.aud_user = @userId ");
                myCommand.Parameters.AddWithValue("@userId", userId);
            }

            if (keyWord != null && keyWord != string.Empty)
            {
                strSQL.Append(" AND LOWER(a.aud_event) LIKE @keyWord ");
                // Lowercasing both sides and wrapping in % gives a case-insensitive substring
                // match, so "Clip" becomes "%clip%".
                keyWord = "%" + keyWord.ToLower() + "%";
                myCommand.Parameters.AddWithValue("@keyWord", keyWord);
            }

            // ID DESC breaks ties between entries with the same timestamp.
            strSQL.Append(" ORDER BY a.aud_date DESC, a.ID DESC;");

            myCommand.CommandText = strSQL.ToString();
            return RunCommand(myCommand);
        }

        public DataTable getErrData(string sourceName, DateTime startDateIn, DateTime endDateIn, string keyWord)
        {
            StringBuilder strSQL = new StringBuilder(9);
            MySqlCommand myCommand = new MySqlCommand();
            strSQL.Append("SELECT e.err_date \"recDate\", e.err_source \"recType\", e.err_e   \"errMsg\", e.err_localmsg \"localmsg\",  e.ID \"recId\" FROM sr_errors e WHERE e.err_date >= @startDate AND e.err_date <= @endDate ");

            myCommand.Parameters.AddWithValue("@startDate", startDateIn);
            myCommand.Parameters.AddWithValue("@endDate", endDateIn);

            // "ERR" means all sources; unlike the audit subtype, this value is compared without
            // uppercasing.
            if (sourceName != "ERR")
            {
                strSQL.Append(" AND e.err_source = @sourceName ");
                myCommand.Parameters.AddWithValue("@sourceName", sourceName);
            }

            if (keyWord != null && keyWord != string.Empty)
            {
                // The same @keyWord parameter is matched against four error columns, and any
                // single match keeps the row.
                strSQL.Append(" AND ( ");
                strSQL.Append("    LOWER(e.err_localmsg) LIKE @keyWord ");
                strSQL.Append(" OR LOWER(e.err_source) LIKE @keyWord ");
                strSQL.Append(" OR LOWER(e.err_msg) LIKE @keyWord ");
                strSQL.Append(" OR LOWER(e.err_e) LIKE @keyWord");
                strSQL.Append(" )");
                keyWord = "%" + keyWord.ToLower() + "%";
                myCommand.Parameters.AddWithValue("@keyWord", keyWord);
            }

            strSQL.Append(" ORDER BY e.err_date DESC, e.ID DESC;");

            myCommand.CommandText = strSQL.ToString();
            return RunCommand(myCommand);
        }

        public DataTable getAsRunData(string subType, DateTime startDateIn, DateTime endDateIn, string keyWord)
        {
            // Runs with no channel, client, program or clip filters.
            return getAsRunData(subType, startDateIn, endDateIn, keyWord, string.Empty);
        }

        public DataTable getAsRunData(string subType, DateTime startDateIn, DateTime endDateIn, string keyWord, string dataTableName, int? channelId = null, int? clientId = null, int? programId = null, string clipName = null)
        {
            StringBuilder strSQL = new StringBuilder(6);
            MySqlCommand myCommand = new MySqlCommand();
            // durationSecs is set only when both ends exist and the end is not before the start;
            // for example, 10:00:00 to 10:00:30 gives 30, and a missing end gives NULL.
            strSQL.Append(@"SELECT 
                c.`name` channelName, 
                a.`ar_start` startDate, 
                a.`ar_end` endDate, 
                CASE WHEN `ar_start` IS NOT NULL AND `ar_end` IS NOT NULL AND `ar_end` >= `ar_start` THEN TIMESTAMPDIFF(SECOND, `ar_start`, `ar_end`) ELSE NULL END durationSecs,
                a.`ar_programID` programId, 
                a.`ar_promoname` title, 
                cl.`name` clientName, 
                cl.`code` clientCode, 
                p.`name` programName, 
                a.`id` recId,
                a.`reconkey` reconkey,
                a.`status` status
            FROM `reports_asrun` a 
            LEFT OUTER JOIN `program` p ON a.`ar_programID` = p.`id` 
            LEFT OUTER JOIN `channel` c ON c.`id` = a.`ar_channelID`
            LEFT OUTER JOIN `client` cl ON  cl.`ID` = `ar_clientID` 
            WHERE a.`ar_start` >= @startDate
              AND a.`ar_start` <= @endDate
");

            myCommand.Parameters.AddWithValue("@startDate", startDateIn);
            myCommand.Parameters.AddWithValue("@endDate", endDateIn);

            List<string> clauses = new List<string>();
            // Each id filter applies only when it is positive, so null or 0 leaves that dimension
            // unfiltered.
            if (channelId.HasValue && channelId > 0 && channelId.HasValue)
            {
                clauses.Add("c.`id` = @channelId");
                myCommand.Parameters.AddWithValue("@channelId", channelId);
            }

            if (clientId.HasValue && clientId > 0 && clientId.HasValue)
            {
                clauses.Add("cl.`id` = @clientId");
                myCommand.Parameters.AddWithValue("@clientId", clientId);
            }

            if (programId.HasValue && programId > 0 && programId.HasValue)
            {
                clauses.Add("p.`id` = @programId");
                myCommand.Parameters.AddWithValue("@programId", programId);
            }

            if (!string.IsNullOrEmpty(clipName))
            {
                // The clip name must equal the promo name exactly; this is not a LIKE match.
                clauses.Add("a.ar_promoname = @promoname");
                myCommand.Parameters.AddWithValue("@promoname", clipName);
            }

            // The base query already ends in WHERE conditions, so each clause is joined on with a
            // leading AND.
            if (clauses.Count > 0)
            {
                int i = 0;
                foreach (string clause in clauses)
                {
                    if (i < clauses.Count)
                    {
                        strSQL.Append(" AND ");
                    }
                    strSQL.Append(clause);
                    i++;
                }
            }

            subType = subType.ToUpper();

            // The keyword matches the client name or the promo name, case-insensitively.
            if (keyWord != null && keyWord != string.Empty)
            {
                strSQL.Append(" AND ( ");
                strSQL.Append("    LOWER(cl.name) LIKE @keyWord ");
                strSQL.Append(" OR LOWER(a.ar_promoname) LIKE @keyWord ");
                strSQL.Append(" )");
                keyWord = "%" + keyWord.ToLower() + "%";
                myCommand.Parameters.AddWithValue("@keyWord", keyWord);
            }

            strSQL.Append(" ORDER BY a.ar_start DESC, a.id DESC;");

            myCommand.CommandText = strSQL.ToString();
            return RunCommand(myCommand);
        }

        // Used for help reports - run different queries depending on the report subtype
        public DataTable getHelpData(FlowReport report, string keyWord)
        {
            // Only the SGA subtype has a query; other subtypes clear report.Columns so the grid
            // shows nothing.
            switch (report.ReportSubType)
            {
                case "SGA":
                    return getHelpSecurityGroupAccess(report, keyWord);
                default:
                    report.Columns = new List<ReportColumn>(0);
                    return new DataTable();
            }
        }

        /*
         * SECURITY GROUP ACCESS - show every enabled security token
         * for a specific security group
         */
        private DataTable getHelpSecurityGroupAccess(FlowReport report, string securityGroup)
        {
            MySqlCommand myCommand = new MySqlCommand(); //Need this because we will most likely be passing parameters.
            // The finally block disposes the command even if the query or the pivot throws.
            try
            {
                string inList = string.Empty;
                // An empty name leaves {0} blank and every group gets a column; a name such as
                // "Editors" narrows the pairing to that one group. A null name also takes this
                // branch, and its parameter is null.
                if (string.Empty != securityGroup)
                {
                    inList = " WHERE g.grp_groupname=@securityGroup ";
                    myCommand.Parameters.AddWithValue("@securityGroup", securityGroup);
                }

                // Only a fixed WHERE fragment is formatted in; the group name travels as a
                // parameter.
                myCommand.CommandText = string.Format(HELP_SGA_SQL, inList);
                DataTable results = RunCommand(myCommand);

                // the table we'll return
                DataTable outTable = new DataTable("crosstab");

                string prevGroupName = string.Empty;
                // currRow is the token's row within the current group, and currCol is the output
                // column, where 0 is featureName and groups start at 1.
                int currRow = 0;
                int currCol = 0;

                // To display the result as a crosstab, we'll need to add columns for
                // each group name.
                report.Columns = new List<ReportColumn>(6);
                // display name first, even if it wasn't found
                report.Columns.Add(new ReportColumn(" ", "featureName", typeof(string), "120", true, 0, true));
                // Column 0 holds the token description and is added before any group columns.
                outTable.Columns.Add("featureName");

                foreach (DataRow row in results.Rows)
                {
                    string thisGroupName = row["group_name"].ToString();

                    // Each change of group name opens a new column and restarts currRow at 0, so
                    // each group refills the same rows from the top.
                    if (thisGroupName != prevGroupName)
                    {
                        // add a column because this is a new group
                        outTable.Columns.Add(thisGroupName);
                        currCol++;

                        // reset the column and row
                        prevGroupName = thisGroupName;
                        currRow = 0;

                        // we also need a ReportColumn object so we can display the data in a grid
                        report.Columns.Add(new ReportColumn(row["group_desc"].ToString(), thisGroupName, typeof(string), "60", true, 0, true));
                    }

                    // Rows are created only while the first group is read, and later groups write
                    // into those rows by index. For tokens A and B in groups G1 and G2, G1 creates
                    // rows 0 and 1 in column 1, and G2 fills column 2 of the same rows. This works
                    // because the query gives every group the same tokens in the same order.
                    if (currCol == 1)
                    {
                        // first meaningful column, add a row for the name
                        DataRow newRow = outTable.NewRow();
                        newRow[0] = row["token_desc"];
                        outTable.Rows.Add(newRow);
                    }

                    /*
                     * Note that this depends on the order returned by the RunCommand(command).
                     * We need to make sure the security group include is ordered by group, 
                     * then token for this to work. Otherwise, the results will be corrupted.
                     */
                    outTable.Rows[currRow][currCol] = (row["enabled"].ToString() == "1") ? " &#10004;" : "&nbsp;";
                    // If a later group returned more tokens than the first, the next Rows[currRow]
                    // access would throw.
                    currRow++;
                }

                // AcceptChanges marks the built rows as unchanged, so the grid sees them as
                // settled data.
                outTable.AcceptChanges();
                // The source table is not needed once the crosstab has been built.
                results.Dispose();

                return outTable;

            }
            finally
            {
                myCommand.Dispose();
            }
        }
    }
}
