/*
 * Installs or upgrades one product's MySQL database by running SQL script files from an install
 * folder, then writes an HTML report of what happened. The constructor checks the database name
 * and reverses the supplied update list. It also picks a script-file prefix from the product and
 * decides between a new install and an update by checking whether the schema already exists.
 * RunUpdateEngine then runs the steps in a fixed order: create the schema if new, mark versions
 * already recorded in `smc_versions`, and run the pre-update script. After that come each pending
 * versioned script, the stored-logic script, views, the serial preference and user grants. Each
 * step leaves an HTML fragment in a feedback field or error string and may set ErrorOnInstall; the
 * report generator reads all of these at the end. Progress is raised through the UpdatingProgress
 * event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;

namespace Flow.Common.Installer
{
    public class UpdateEngine
    {
        public enum InstallType
        {
            New,
            Update
        }

        /// <summary>
        /// Set in the constructor only for products B, S and E. For any other product it stays
        /// empty, so script paths become names such as `\db\new\_NEW.sql`.
        /// </summary>
        private readonly string dbFilePrefix = string.Empty;

        private readonly string installFolder;
        private readonly List<UpdateItem> updateList = new List<UpdateItem>();
        private readonly string dbIP;
        private readonly string dbPort;
        private readonly string dbUser;
        private readonly string dbPassword;
        private readonly string dbName;
        private readonly SerialDecode serial;
        /// <summary>
        /// The feedback fields hold one HTML row each, written by their script step and joined in
        /// RunReportGenerator. A step that never runs leaves its field empty, or null for
        /// alwaysFbk, which concatenates as nothing.
        /// </summary>
        private string viewsFbk = "";
        private string alwaysFbk;
        private string newFbk = "";
        private string preFbk = "";
        private readonly SerialEnum.Product productClass;

        /// <summary>
        /// Set to true by any failing step and not reset anywhere in this class. It decides which
        /// heading the report shows.
        /// </summary>
        public bool ErrorOnInstall;
        /// <summary>
        /// Assigned only in RunUpdates, as the pending count plus 2 for the stored-logic and view
        /// steps reported after it. If RunUpdates does not run, it stays 0 and the final event
        /// reports 0 of 0.
        /// </summary>
        private int numUpdatesToRun;
        /// <summary>
        /// `{0}` is replaced with dbName by string.Format in AddUsers. Two accounts get SELECT and
        /// the third also gets UPDATE, INSERT and DELETE, all limited to that one schema.
        /// </summary>
        internal readonly string defaultUsers = @" USE mysql;
            GRANT SELECT ON `{0}`.* TO 'Player'@'%' IDENTIFIED BY PASSWORD '*PLAYER_PASSWORD_HASH'; 
			GRANT SELECT ON `{0}`.* TO 'Blade'@'%' IDENTIFIED BY PASSWORD '*BLADE_PASSWORD_HASH';
            GRANT SELECT, UPDATE, INSERT, DELETE ON `{0}`.* TO 'Updater'@'%' IDENTIFIED BY PASSWORD '*UPDATER_PASSWORD_HASH';";



        /// <summary>
        /// Trailing slashes are trimmed so that the `\`-joined paths below never hold a doubled
        /// separator. The list argument is kept by reference and reversed in place, so the caller's
        /// list changes order too. Reading DBExists here opens a connection during construction.
        /// </summary>
        public UpdateEngine(SerialEnum.Product productClassIn, string serialNumberIn, string installFolderIn, string dbIPIn, string dbPortIn, string dbLoginIN, string dbPassIn, string dbNameIn, List<UpdateItem> updateListIn){
            installFolder = installFolderIn.TrimEnd(new[] { '\\', '/' });
            dbIP = dbIPIn;
            dbPort = dbPortIn;
            dbUser = dbLoginIN;
            dbPassword = dbPassIn;
            productClass = productClassIn;
            dbName = dbNameIn.Trim();
            // dbName is pasted into backtick-quoted SQL without parameters, so only letters,
            // digits, underscore and hyphen are accepted. For example, "flow_db-2" passes, while
            // "flow db" or "a`b" throws.
            Regex r = new Regex(@"^[-\w]+$");
            if (!r.IsMatch(dbName)) {
                throw new Exception("Bad database name given. ");
            }
            updateList = updateListIn;
            updateList.Reverse();
            if (!string.IsNullOrEmpty(serialNumberIn)){
                serial = new SerialDecode(serialNumberIn);
            }

            switch (productClass){
                case SerialEnum.Product.B:
                    dbFilePrefix = "talmevia";
                    break;
                case SerialEnum.Product.S:
                    dbFilePrefix = "SuperTicker";
                    break;
                case SerialEnum.Product.E:
                    dbFilePrefix = "election";
                    break;
            }

            // If the existence check fails with an error, DBExists returns false, so the engine
            // picks a new install and records the message in Err.
            InsType = DBExists ? InstallType.Update : InstallType.New;
        }

        private InstallType InsType { get; set; }

        public string Err { get; set; }
        public string otherErr { get; set; }
        public string Fbk { get; set; }
        public string UpdateReportHtml { get; private set; }
        public string BasicReportHtml { get; private set; }
        public bool IsReportSaved { get; private set; }
        public bool IsReportGenerated { get; private set; }

        public event EventHandler<UpdateProgressEventArgs> UpdatingProgress;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnUpdating(UpdateProgressEventArgs ue){
            var h = UpdatingProgress;
            if (h != null){
                h(this, ue);
            }
        }

        /// <summary>
        /// A new install still continues into the update list after the schema is created. If
        /// CreateUpdateList fails, every script step is skipped but the report is still produced.
        /// With 3 pending updates, numUpdatesToRun is 5: per-update events report 20, 40 and 60
        /// percent, stored logic reports 3/5 = 60, views 80, and completion 100.
        /// </summary>
        public void RunUpdateEngine(){
            if (InsType == InstallType.New){
                OnUpdating(new UpdateProgressEventArgs("starting new install", 0, 0, 0));
                RunNew();
            }
            if (CreateUpdateList()){
                RunPreUpdateScript();
                RunUpdates();
                OnUpdating(new UpdateProgressEventArgs("starting stored logic install", Convert.ToDouble(numUpdatesToRun - 2) / Convert.ToDouble(numUpdatesToRun) * 100, numUpdatesToRun - 2, numUpdatesToRun));
                RunAlways();
                OnUpdating(new UpdateProgressEventArgs("starting view install", Convert.ToDouble(numUpdatesToRun - 1) / Convert.ToDouble(numUpdatesToRun) * 100, numUpdatesToRun - 1, numUpdatesToRun));
                RunViews();
                AddSerial();
                AddUsers();
            }
            RunReportGenerator();
            OnUpdating(new UpdateProgressEventArgs("update complete", 100, numUpdatesToRun, numUpdatesToRun));
        }

        /// <summary>
        /// The `_UPDATE_0.sql` script is optional, and when it is absent preFbk stays empty. It is
        /// not recorded in `smc_versions`, so it runs on every engine run for as long as the file
        /// exists. It runs before the versioned updates.
        /// </summary>
        private void RunPreUpdateScript(){
            try{
                var scriptText = "";
                if (File.Exists(PreUpdateScriptInstallLocation)){
                    using (var sr = new StreamReader(PreUpdateScriptInstallLocation)){
                        scriptText = sr.ReadToEnd();
                    }

                    using (var sql = new MySqlConnection(DBConnectionString)){
                        sql.Open();
                        using (var cmd = new MySqlCommand((UseDbSql + scriptText), sql)){
                            cmd.ExecuteNonQuery();
                        }
                        sql.Close();
                    }

                    preFbk = DivRow("green_light", "Pre-updates script", "Applied successfully");
                }
            } catch (Exception ex){
                ErrorOnInstall = true;
                preFbk = DivRow("red_light", "Pre-updates script", "Problem duing execution" + ex.Message);
            }
        }

        /// <summary>
        /// Changes a server-wide setting rather than a schema setting. Failures go to otherErr,
        /// which appears in the report's error section rather than its heading.
        /// </summary>
        private void SetGlobals(){
            try{
                using (var sql = new MySqlConnection(DBConnectionString)){
                    sql.Open();
                    using (var cmd = new MySqlCommand("SET GLOBAL innodb_file_format='barracuda'; ", sql)){
                        cmd.ExecuteNonQuery();
                    }
                    sql.Close();
                }
            } catch (Exception ex){
                ErrorOnInstall = true;
                otherErr += DivRow("red_light", "SetGlobals", ex.Message);
            }
        }

        /// <summary>
        /// The optional user script is appended to defaultUsers before formatting, so any `{0}` in
        /// it also becomes the database name. Any literal braces in it must be doubled, or
        /// string.Format throws and the failure is recorded. The grants begin with `USE mysql`, so
        /// UseDbSql is appended afterwards to switch back to the product schema.
        /// </summary>
        private void AddUsers(){
            try{
                var scriptText = "";
                if (File.Exists(UserScriptInstallLocation)){
                    using (var sr = new StreamReader(UserScriptInstallLocation)){
                        scriptText = sr.ReadToEnd();
                    }
                }

                using (var sql = new MySqlConnection(DBConnectionString)){
                    sql.Open();
                    using (var cmd = new MySqlCommand((string.Format(defaultUsers + scriptText, dbName)) + UseDbSql, sql)){
                        cmd.ExecuteNonQuery();
                        // The same command object is reused with new text on the same connection,
                        // right after the grants run.
                        cmd.CommandText = @"FLUSH PRIVILEGES;";
                        cmd.ExecuteNonQuery();
                    }
                    sql.Close();
                }
            } catch (Exception ex){
                ErrorOnInstall = true;
                otherErr += DivRow("red_light", "AddUsers", ex.Message);
            }


        }

        /// <summary>
        /// Does nothing unless a non-empty serial number was passed to the constructor.
        /// </summary>
        private void AddSerial(){
            if (serial == null){
                return;
            }

            AddPreference("Flow", "Serial", serial.Serial);
        }

        /// <summary>
        /// Blank names are ignored and the value is trimmed. Like the serial, it is inserted only
        /// when no Flow/Theme row exists, so an existing theme is never overwritten.
        /// </summary>
        public void AddTheme(string themeName){
            if (string.IsNullOrWhiteSpace(themeName)){
                return;
            }

            AddPreference("Flow", "Theme", themeName.Trim());
        }


        /// <summary>
        /// Insert-if-absent on `smc_preferences`, keyed by group and key name. There is no catch
        /// here, so a database error propagates to the caller. From RunUpdateEngine, that means
        /// AddUsers and the report are skipped.
        /// </summary>
        private void AddPreference(string groupName, string keyName, string keyValue){
            if (string.IsNullOrWhiteSpace(groupName) || string.IsNullOrWhiteSpace(keyName)){
                return;
            }

            using (var sql = new MySqlConnection(DBConnectionString)){
                sql.Open();
                using (var cmd = new MySqlCommand($"USE `{dbName}`; SELECT `KeyValue` FROM `smc_preferences` WHERE `GroupName`=@groupName AND `KeyName`=@keyName; ", sql)){
                    cmd.Parameters.AddWithValue("keyName", keyName);
                    cmd.Parameters.AddWithValue("groupName", groupName);
                    using (var rd = cmd.ExecuteReader()){
                        if (rd.HasRows){
                            // Leaving here disposes the reader, command and connection through
                            // their using blocks.
                            return;
                        }
                        rd.Close();
                        // The groupName and keyName parameters added for the SELECT stay on the
                        // command and are reused by the INSERT, so only keyValue is added.
                        cmd.Parameters.AddWithValue("keyValue", keyValue);
                        cmd.CommandText = $"USE `{dbName}`; INSERT INTO `smc_preferences` (`GroupName`, `KeyName`, `KeyValue`) VALUES (@groupName, @keyName, @keyValue);";
                        cmd.ExecuteNonQuery();
                    }
                }
                sql.Close();
            }
        }

        /// <summary>
        /// The migration helper is called before versions are read. Each successful row in
        /// `smc_versions` is then compared with every list item, and matches are marked Exists.
        /// Items with no match keep their current status. On any exception the message is appended
        /// to Err and false is returned, which makes RunUpdateEngine skip all script steps.
        /// </summary>
        private bool CreateUpdateList(){
            try{
                var m = new InstallMigrationHelperForFlowCommon(productClass, dbName, dbUser, dbPassword, dbIP, dbPort, updateList);
                m.CheckPorpoiseVersionMigrationStatus();
                using (var sql = new MySqlConnection(DBConnectionString)){
                    sql.Open();
                    // Only SUCCESS rows count. A version logged as MISSING or with an error
                    // message therefore stays pending and is retried on the next run.
                    using (var cmd = new MySqlCommand(UseDbSql + "SELECT * FROM `smc_versions` WHERE `status`='SUCCESS' ORDER BY `ID`;", sql)){
                        using (var rd = cmd.ExecuteReader()){
                            while (rd.Read()){
                                foreach (var item in updateList){
                                    // Only a stored version equal to this item's version text
                                    // marks the item as already applied.
                                    if (rd[@"version"].ToString() == item.Version){
                                        item.UpdateItemStatus = UpdateItem.UpdateStatus.Exists;
                                        item.UpdateDetails = "Already updated";
                                    }
                                }
                            }
                        }
                    }
                    sql.Close();
                }
            } catch (Exception ex){
                ErrorOnInstall = true;
                Err += "<br />" + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The reader is opened outside the try, so a missing `_NEW.sql` throws out of
        /// RunUpdateEngine instead of being recorded. The collation is the helper's charset plus
        /// `_unicode_ci`; for example, "utf8mb4" gives utf8mb4_unicode_ci. The new-schema script
        /// runs on the same connection right after the USE.
        /// </summary>
        private void RunNew(){
            using (var sr = new StreamReader(NewDBScriptInstallLocation)){
                var s = sr.ReadToEnd();
                try{
                    using (var sql = new MySqlConnection(DBConnectionString)){
                        sql.Open();
                        using (var cmd = new MySqlCommand(string.Format("CREATE DATABASE `{0}` CHARACTER SET {1} COLLATE {1}_unicode_ci; USE `{0}`;", dbName, DatabaseVersionHelper.GetUtfVersion(dbIP, dbPort, dbUser, dbPassword)), sql)){
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = s;
                            cmd.ExecuteNonQuery();
                            newFbk = DivRow("green_light", "New database", "Created successfully");
                        }
                        sql.Close();
                    }
                } catch (Exception ex){
                    ErrorOnInstall = true;
                    Err += "<br />" + ex.Message;
                    newFbk = DivRow("red_light", "New database", "Problem duing execution" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Views are optional: with no file, viewsFbk stays empty and nothing is reported for this
        /// step.
        /// </summary>
        private void RunViews(){
            if (!File.Exists(ViewScriptInstallLocation)){
                return;
            }
            using (var sr = new StreamReader(ViewScriptInstallLocation)){
                var s = sr.ReadToEnd();
                try{
                    using (var sql = new MySqlConnection(DBConnectionString)){
                        sql.Open();
                        using (var cmd = new MySqlCommand(UseDbSql + s, sql)){
                            cmd.ExecuteNonQuery();
                            viewsFbk = DivRow("green_light", "Database views", "Created successfully");
                        }
                        sql.Close();
                    }
                } catch (Exception ex){
                    ErrorOnInstall = true;
                    Err += "<br />" + ex.Message;
                    viewsFbk = DivRow("red_light", "Database views", "Problem duing execution" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Unlike the views file, this file is required, because its reader is opened outside the
        /// try. A failure sets the flag and alwaysFbk but adds nothing to Err, so it does not
        /// appear in the report heading.
        /// </summary>
        private void RunAlways(){
            using (var sr = new StreamReader(AlwaysScriptInstallLocation)){
                var s = sr.ReadToEnd();
                try{
                    using (var sql = new MySqlConnection(DBConnectionString)){
                        sql.Open();
                        using (var cmd = new MySqlCommand(UseDbSql + s, sql)){
                            cmd.ExecuteNonQuery();
                            alwaysFbk = DivRow("green_light", "Stored database logic", "Update complete");
                        }
                        sql.Close();
                    }
                } catch (Exception ex){
                    ErrorOnInstall = true;
                    alwaysFbk = DivRow("red_light", "Database procedures and functions", "Problem during execution: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// The `sr_errors` table is cleared first. Each pending item then runs in its own
        /// transaction on one shared connection. On success or a missing file, all rows for that
        /// version are deleted before one status row is inserted. In MySQL, statements that commit
        /// implicitly, such as DDL, are not undone by the rollback in the catch.
        /// </summary>
        private void RunUpdates(){
            var updatesToRun = updateList.Where(w => w.UpdateItemStatus == UpdateItem.UpdateStatus.UpdateNeeded).ToList();
            const string dbLogVer = @"{0} DELETE FROM `smc_versions` WHERE `version`=@ver; INSERT INTO `smc_versions` (`version`, `updated`, `status`) VALUES (@ver, NOW(), @status);";
            using (var sql = new MySqlConnection(DBConnectionString)){
                sql.Open();
                using (var deleteerrors = new MySqlCommand(UseDbSql + "DELETE FROM sr_errors;", sql)){
                    deleteerrors.ExecuteNonQuery();
                }

                // The two extra steps are the stored-logic and view scripts that RunUpdateEngine
                // reports after this loop.
                numUpdatesToRun = updatesToRun.Count + 2;
                double count = 1;
                foreach (var updateItem in updatesToRun){
                    OnUpdating(new UpdateProgressEventArgs(updateItem.Version, (count /numUpdatesToRun) * 100, Convert.ToInt32(count), numUpdatesToRun));
                    count++;
                    using (var trans = sql.BeginTransaction()){
                        try{
                            // The path comes from the item, given the install folder and product
                            // prefix. A missing file is logged as MISSING, and the item is
                            // reported as an error.
                            if (File.Exists(updateItem.InstallLocation(installFolder, dbFilePrefix))){
                                using (var sr = new StreamReader(updateItem.InstallLocation(installFolder, dbFilePrefix))){
                                    using (var cmd = new MySqlCommand(UseDbSql + sr.ReadToEnd(), sql)){
                                        cmd.ExecuteNonQuery();
                                        // The same command is reused: its text is swapped for the
                                        // version-log SQL, and the parameters are added only after
                                        // the script has run.
                                        cmd.CommandText = string.Format(dbLogVer, UseDbSql);
                                        cmd.Parameters.AddWithValue("ver", updateItem.Version);
                                        cmd.Parameters.AddWithValue("status", "SUCCESS");
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                trans.Commit();
                                updateItem.UpdateItemStatus = UpdateItem.UpdateStatus.Successful;
                                updateItem.UpdateDetails = "Update applied";
                            }else{
                                using (var cmd = new MySqlCommand(string.Format(dbLogVer, UseDbSql), sql)){
                                    cmd.Parameters.AddWithValue("ver", updateItem.Version);
                                    cmd.Parameters.AddWithValue("status", "MISSING");
                                    cmd.ExecuteNonQuery();
                                }
                                trans.Commit();
                                updateItem.UpdateItemStatus = UpdateItem.UpdateStatus.Error;
                                updateItem.UpdateDetails = "Not found.";
                            }
                        } catch (Exception ex){
                            trans.Rollback();
                            ErrorOnInstall = true;
                            updateItem.UpdateItemStatus = UpdateItem.UpdateStatus.Error;
                            updateItem.UpdateDetails = ex.Message;
                            // This row is written after the rollback, outside any transaction,
                            // with the exception message as its status. No delete is done first,
                            // so repeated failures leave several rows for one version.
                            const string sqlQ = "{0} INSERT INTO `smc_versions` (`version`, `updated`, `status`) VALUES (@ver, NOW(), @msg);";
                            using (var cmd2 = new MySqlCommand(string.Format(sqlQ, UseDbSql), sql)){
                                cmd2.Parameters.AddWithValue("ver", updateItem.Version);
                                cmd2.Parameters.AddWithValue("msg", updateItem.UpdateDetails);
                                cmd2.ExecuteNonQuery();
                            }
                        }
                    }
                }
                sql.Close();
            }
        }

        /// <summary>
        /// Builds three HTML sections and fills a template that must hold placeholders `{0}` to
        /// `{3}`, with any other braces doubled. BasicReportHtml omits the already-applied section
        /// and rewrites image paths from `../images` to `images`. The file write overwrites
        /// `Uploads\InstallReport.htm`; if it throws, IsReportGenerated stays true and
        /// IsReportSaved stays false.
        /// </summary>
        private void RunReportGenerator(){
            var instText = InsType == InstallType.New ? "NEW" : "UPDATE";
            instText = "<h1>" + instText + " INSTALLATION COMPLETE</h1>";
            // Err is placed in the heading as is, and it holds errors from the existence check,
            // update-list, new-schema and view steps.
            instText += ErrorOnInstall ? "<h2 style=\"color:#fccdd3;\">"+"The install ran with some errors<b>" + Err+"</b></h2>" : "<h2 style=\"color:#b6e9a7;\">The install ran with no errors</h2>";
            instText +=  Fbk;

            var errMsgTxt = "<p>There were no install errors.</p>";
            // The section lists otherErr and every item in Error state. It appears when either the
            // flag is set or an item failed.
            if (ErrorOnInstall || updateList.Any(i => i.UpdateItemStatus == UpdateItem.UpdateStatus.Error)){
                var errorList = updateList.Where(i => i.UpdateItemStatus == UpdateItem.UpdateStatus.Error);
                errMsgTxt = "<p>There were some install errors.</p>";
                errMsgTxt += otherErr;
                foreach (var errorItem in errorList){
                    errMsgTxt += DivRow("red_light", "update v" + errorItem.Version, errorItem.UpdateDetails);
                }
            }

            // The script-step fragments are always included, even when empty, ahead of the
            // per-version success rows.
            var updateMsgTxt = @"<p>The following updates were applied.</p>" + newFbk + preFbk + viewsFbk + alwaysFbk;
            if (updateList.Any(i => i.UpdateItemStatus == UpdateItem.UpdateStatus.Successful)){
                var successList = updateList.Where(i => i.UpdateItemStatus == UpdateItem.UpdateStatus.Successful);
                foreach (var successItem in successList){
                    updateMsgTxt += DivRow("green_light", "update v" + successItem.Version, successItem.UpdateDetails);
                }
            }

            var notNecessaryMsgTxt = "<p>The following updates were already on your system.</p>";
            if (updateList.Any(i => i.UpdateItemStatus == UpdateItem.UpdateStatus.Exists)){
                var existsList = updateList.Where(i => i.UpdateItemStatus == UpdateItem.UpdateStatus.Exists);
                foreach (var existsItem in existsList){
                    notNecessaryMsgTxt += DivRow("grey_light", "update v" + existsItem.Version, existsItem.UpdateDetails);
                }
            }

            using (var r = new StreamReader(installFolder + @"\FlowCode\Installer\SampleUpdateReport.htm")){
                UpdateReportHtml = r.ReadToEnd();
            }
            BasicReportHtml = string.Format(@"{0}<fieldset><legend>Install Errors</legend>{1}</fieldset><fieldset><legend>Installed Updates</legend>{2}</fieldset>", instText, errMsgTxt, updateMsgTxt);
            BasicReportHtml = BasicReportHtml.Replace("../images", "images");
            UpdateReportHtml = string.Format(UpdateReportHtml, instText, errMsgTxt, updateMsgTxt, notNecessaryMsgTxt);
            IsReportGenerated = true;
            using (var fs = new FileStream(installFolder + @"\Uploads\InstallReport.htm", FileMode.Create)){
                using (var sw = new StreamWriter(fs)){
                    sw.Write(UpdateReportHtml);
                    sw.Close();
                    IsReportSaved = true;
                }
            }
        }

        /// <summary>
        /// Builds one three-column row, with values inserted as given. For example, ("green_light",
        /// "update v1.2", "Update applied") shows `../images/icons/green_light.png` beside the two
        /// texts.
        /// </summary>
        public string DivRow(string lightIcon, string listVersion, string versionMessage){
            return string.Format("<div class=\"i\"><img src=\"../images/icons/{0}.png\" style=\"height:20px;\"/></div><div class=\"l\">{1}</div><div class=\"r\">{2}</div><div style=\"clear:both;\"></div>", lightIcon, listVersion, versionMessage);
        }

        /// <summary>
        /// Opens a new connection on each read and queries information_schema with the name as a
        /// parameter. Any failure returns false and appends to Err.
        /// </summary>
        public bool DBExists
        {
            get{
                var dbExists = false;
                using (var sql = new MySqlConnection(DBConnectionString)){
                    try{
                        sql.Open();
                        var stExistsQuery = "SELECT 1 FROM `INFORMATION_SCHEMA`.`SCHEMATA` WHERE `SCHEMA_NAME` = @dbName;";
                        using (var cmd = new MySqlCommand(stExistsQuery, sql)){
                            cmd.Parameters.AddWithValue("dbName", dbName);
                            using (var rd = cmd.ExecuteReader()){
                                if (rd.HasRows){
                                    dbExists = true;
                                }
                            }
                            sql.Close();
                        }
                    } catch (Exception ex){
                        ErrorOnInstall = true;
                        Err += "<br />" + ex.Message;
                    }
                }
                return dbExists;
            }
        }

        /// <summary>
        /// No database is named in this string, which is why every schema-specific command is
        /// prefixed with UseDbSql. The charset comes from the helper on each read, and the
        /// 600-second command timeout allows long-running scripts.
        /// </summary>
        public string DBConnectionString { get { return string.Format("server={0};port={1};uid={2};pwd={3};pooling=true;respect binary flags=false;Character Set={4};default command timeout=600", dbIP, dbPort, dbUser, dbPassword, DatabaseVersionHelper.GetUtfVersion(dbIP, dbPort, dbUser, dbPassword)); } }

        /// <summary>
        /// The surrounding spaces let this be joined straight onto script text without running
        /// words together.
        /// </summary>
        public string UseDbSql { get { return string.Format(" USE `{0}`; ", dbName); } }

        /// <summary>
        /// For example, installFolder `C:\Flow` and prefix "election" give
        /// `C:\Flow\db\new\election_NEW.sql`.
        /// </summary>
        public string NewDBScriptInstallLocation { get { return string.Format(@"{0}\db\new\{1}_NEW.sql", installFolder, dbFilePrefix); } }
        public string ViewScriptInstallLocation { get { return string.Format(@"{0}\db\new\{1}_Views.sql", installFolder, dbFilePrefix); } }
        public string AlwaysScriptInstallLocation { get { return string.Format(@"{0}\db\new\{1}_ALWAYS.sql", installFolder, dbFilePrefix); } }
        public string UserScriptInstallLocation { get { return string.Format(@"{0}\db\new\{1}_USERS.sql", installFolder, dbFilePrefix); } }
        public string PreUpdateScriptInstallLocation { get { return string.Format(@"{0}\db\new\{1}_UPDATE_0.sql", installFolder, dbFilePrefix); } }


        /// <summary>
        /// Re-runs CreateUpdateList, which queries the database and marks items, then picks the
        /// highest Exists item by generation, month, week and day. With no recorded versions,
        /// SingleOrDefault returns null and the fixed text is returned.
        /// </summary>
        public string GetLatestVersion {
            get {
                CreateUpdateList();
                var latestKnown = updateList.Where(v => v.UpdateItemStatus == UpdateItem.UpdateStatus.Exists).OrderByDescending(o => o.GenerationVersion).ThenByDescending(o => o.MonthVersion).ThenByDescending(o => o.WeekVersion).ThenByDescending(o => o.DayVersion).Take(1).SingleOrDefault();
                return latestKnown == null ? @"no version found" : latestKnown.Version;
            }
        }
    }
}
