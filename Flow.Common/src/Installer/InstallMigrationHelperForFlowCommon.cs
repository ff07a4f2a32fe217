using System;
using System.Collections.Generic;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace Flow.Common.Installer
{
    /// <summary>
    /// Moves legacy schema version records into smc_versions for products B, S and E.
    /// </summary>
    public class InstallMigrationHelperForFlowCommon
    {
        public string DatabaseName { get; set; }
        public string DatabaseLocation { get; set; }
        public string DatabasePort { get; set; }
        public string DatabaseLogin { get; set; }
        public string DatabasePassword { get; set; }

        public SerialEnum.Product ProductClass { get; set; }

        /// <summary>
        /// Updates to record as applied; order is the insert order into smc_versions.
        /// </summary>
        public List<UpdateItem> CurrentUpdateList { get; set; }

        public InstallMigrationHelperForFlowCommon(SerialEnum.Product productIn, string dbNameIn, string dbLoginIn, string dbPassIn, string dbLocationIn, string dbPortIn, List<UpdateItem> updateListIn)
        {
            this.DatabaseName = dbNameIn;
            this.DatabaseLocation = dbLocationIn;
            this.DatabaseLogin = dbLoginIn;
            this.DatabasePassword = dbPassIn;
            this.ProductClass = productIn;
            this.CurrentUpdateList = updateListIn;
            DatabasePort = dbPortIn;
        }

        private string EscapedDatabaseName
        {
            // Doubling backticks keeps the name valid inside the backtick-quoted USE statements
            // below.
            get { return (DatabaseName ?? string.Empty).Replace("`", "``"); }
        }

        /// <summary>
        /// Runs the conversion only when smc_versions is absent, so calling it again after success
        /// does nothing.
        /// </summary>
        public void CheckPorpoiseVersionMigrationStatus()
        {
            using (MySqlConnection conn = new MySqlConnection(this.ConnectionString))
            {
                conn.Open();

                using (MySqlCommand command = new MySqlCommand(
                    string.Format("USE `{0}`; SHOW TABLES LIKE 'smc_versions'; ", EscapedDatabaseName), conn))
                {
                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        // Conversion opens its own connection while this reader is still open on
                        // the first one.
                        if (!dr.HasRows)
                        {
                            //first try at this so go ahead and create the table and convert the current db values
                            this.ConvertToSmcVersionTable();
                        }
                    }
                }
                conn.Close();
            }
        }

        //MySql connection string according to Flow installer 
        public string ConnectionString
        {
            // No database is named here; every command selects it with its own USE statement. Each
            // read also probes the server for the character set.
            get
            {
                string cs = string.Format("server={0};port={1};uid={2};pwd={3};pooling=true;respect binary flags=false;Character Set={4};default command timeout=600", DatabaseLocation, DatabasePort, this.DatabaseLogin, this.DatabasePassword, DatabaseVersionHelper.GetUtfVersion(DatabaseLocation, DatabasePort, this.DatabaseLogin, this.DatabasePassword));
                return cs;
            }
        }

        /// <summary>
        /// The CREATE TABLE has no IF NOT EXISTS, so calling this when smc_versions exists throws
        /// before any rows are copied.
        /// </summary>
        public void ConvertToSmcVersionTable()
        {
            using (MySqlConnection conn = new MySqlConnection(this.ConnectionString))
            {
                conn.Open();
                string command = string.Format("USE `{0}`; " +
                                                    "CREATE TABLE `smc_versions`( " +
                                                        "`ID` INT(10) UNSIGNED NOT NULL AUTO_INCREMENT, " +
                                                        "`version` VARCHAR(55) COMMENT 'schema version update in the W.X.Y.Z format', " +
                                                        "`updated` DATETIME COMMENT 'when the schema was applied', " +
                                                        "`status` VARCHAR(255) COMMENT 'SUCCESS or text representing the issue', " +
                                                        "PRIMARY KEY (`ID`) ) DEFAULT CHARSET={1}; ",
                                                        EscapedDatabaseName, DatabaseVersionHelper.GetUtfVersion(DatabaseLocation, DatabasePort, this.DatabaseLogin, this.DatabasePassword));

                using (MySqlCommand cmd = new MySqlCommand(command, conn))
                {
                    cmd.ExecuteNonQuery();
                }

                // Other product values create the table but copy no versions.
                switch (ProductClass)
                {
                    case SerialEnum.Product.B:
                        ConvertPrePorpoiseTalmeviaVersion();
                        break;
                    case SerialEnum.Product.S:
                        ConvertPrePorpoiseSuperTickerVersion();
                        break;
                    case SerialEnum.Product.E:
                        ConvertPrePorpoiseElectorVersion();
                        break;
                }
            }
        }

        //we have already upgraded to a Porpoise version and now validating that it is in a good state to move forward
        public void ConvertPrePorpoiseElectorVersion()
        {
            try
            {
                // If no DbVersion row exists this default item is used as the upper bound.
                UpdateItem dbItem = new UpdateItem();

                //grab the last thing we did
                using (MySqlConnection conn = new MySqlConnection(this.ConnectionString))
                {
                    conn.Open();
                    string audit = string.Format("USE `{0}`; " +
                                                    "SELECT `config_value` FROM `sr_config` WHERE `config_name`='DbVersion';", EscapedDatabaseName);

                    //kind of a special case the version might be from the Version table
                    using (MySqlCommand cmdVer = new MySqlCommand(audit, conn))
                    {
                        using (MySqlDataReader dr = cmdVer.ExecuteReader())
                        {
                            // Only the first matching row is used.
                            if (dr.Read())
                            {
                                dbItem = new UpdateItem(dr["config_value"].ToString());
                            }
                        }
                    }
                    conn.Close();
                }

                //make sure the new table is filled in with all the versions 
                FillNewVersionTableFromOld(dbItem, System.DateTime.Now);
            }
            catch
            {
                throw;
            }
        }

        //we have already upgraded to a Porpoise version and now validating that it is in a good state to move forward
        public void ConvertPrePorpoiseTalmeviaVersion()
        {
            try
            {
                UpdateItem dbItem = new UpdateItem();

                //grab the last thing we did
                using (MySqlConnection conn = new MySqlConnection(this.ConnectionString))
                {
                    conn.Open();

                    string audit = string.Format("USE `{0}`; " +
                                                    "SELECT `c_value` FROM `smc_config` WHERE `c_name`='Version';", EscapedDatabaseName);

                    //kind of a special case the version might be from the Version table
                    using (MySqlCommand cmdVer = new MySqlCommand(audit, conn))
                    {
                        using (MySqlDataReader dr = cmdVer.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                dr.Read();
                                dbItem = new UpdateItem(dr["c_value"].ToString());
                            }
                        }
                    }

                    conn.Close();
                }

                //make sure the new table is filled in with all the versions 
                FillNewVersionTableFromOld(dbItem, System.DateTime.Now);
            }
            catch
            {
                throw;
            }
        }

        //we have already upgraded to a Porpoise version and now validating that it is in a good state to move forward
        public void ConvertPrePorpoiseSuperTickerVersion()
        {
            try
            {
                UpdateItem dbItem = new UpdateItem();
                // Falls back to now when no audit row is found.
                System.DateTime lastUpdateTime = System.DateTime.Now;

                //grab the last thing we did
                using (MySqlConnection conn = new MySqlConnection(this.ConnectionString))
                {
                    conn.Open();

                    string audit = string.Format("USE `{0}`; "
                        + "SELECT * FROM `sr_audit` WHERE `aud_type`='SYS' AND `aud_event` LIKE '%Update%' ORDER BY `ID` DESC LIMIT 1;", EscapedDatabaseName);

                    using (MySqlCommand cmd = new MySqlCommand(audit, conn))
                    {
                        using (MySqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                //first get our version from the last update in the audit table
                                //aud_event = 'Successful Update 1.0.2.6'  
                                string[] res = dr["aud_event"].ToString().Split(' ');
                                // Fewer than four numeric parts or a non-numeric part throws, aborting
                                // the migration after the table was created.
                                string[] resVars = res[2].Split('.');  //should be in version form 1.0.2.6 so split it apart
                                dbItem = new UpdateItem(Convert.ToInt32(resVars[0]), Convert.ToInt32(resVars[1]), Convert.ToInt32(resVars[2]), Convert.ToInt32(resVars[3]));

                                lastUpdateTime = dr.GetDateTime("aud_date");
                            }
                        }
                    }
                    conn.Close();

                    //make sure the new table is full filled in with all the versions 
                    this.FillNewVersionTableFromOld(dbItem, lastUpdateTime);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts every update up to UpToVersionIn as SUCCESS with one shared timestamp; the real
        /// per-update times are not known.
        /// </summary>
        private void FillNewVersionTableFromOld(UpdateItem UpToVersionIn, DateTime lastUpdateTime)
        {
            using (MySqlConnection conn = new MySqlConnection(this.ConnectionString))
            {
                conn.Open();
                // The same command object first selects the database, then is reused for the
                // prepared insert.
                using (MySqlCommand cmd = new MySqlCommand(string.Format("USE `{0}`;", EscapedDatabaseName), conn))
                {
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "INSERT INTO `smc_versions` (`version`, `updated`, `status`) VALUES (@version, @verDate, 'SUCCESS');";
                    // The empty value is a placeholder so Prepare knows the parameter; each loop
                    // sets the real version.
                    cmd.Parameters.AddWithValue("version", "");
                    cmd.Parameters.AddWithValue("verDate", lastUpdateTime);
                    cmd.Prepare();

                    foreach (var item in CurrentUpdateList)
                    {
                        //if less than or equal to the known last update then assume it was succesful and add it to the new smc_version table with timestamp
                        if (UpToVersionIn.CompareTo(item) <= 0)
                        {
                            cmd.Parameters["version"].Value = item.Version;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                conn.Close();
            }
        }
    }
}
