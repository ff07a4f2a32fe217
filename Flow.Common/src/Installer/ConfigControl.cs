/*
 * Connects an installed Flow web application to a MySQL server. It stores the server, port, login,
 * password and database chosen during installation and builds MySQL connection strings from them.
 * It also reads and rewrites the connection-strings XML file under the install folder. Failures
 * are not thrown: they are logged to the Windows event log and reported through HasError and
 * ErrorDetails, so callers check those fields after each call.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using MineRia;
using System.Reflection;

namespace Flow.Common.Installer
{
    public class ConfigControl
    {
        private const string ConnectionConfigFileName = @"Configurations\Web.Live.config";
        private readonly string installFolder;
        private readonly string dbIP;
        private readonly string dbUser;
        private readonly string dbPassword;
        private readonly string dbName;
        private readonly string dbPort;
        private readonly string configFilePath;
        private readonly bool userVariables;
        /// <summary>
        /// Set to true by the file methods when they catch an exception, and nothing in this class
        /// clears it. IsValidDatabase reports only through ErrorDetails and its return value.
        /// </summary>
        public bool HasError = false;
        public string ErrorDetails = string.Empty;

        public ConfigControl(string installFolderIn, string dbIPIn, string dbPortIn, string dbLoginIN, string dbPassIn, string dbNameIn, bool allowUserVariables = false)
        {
            this.installFolder = installFolderIn;
            this.dbIP = dbIPIn;
            this.dbPort = dbPortIn;
            this.dbUser = dbLoginIN;
            this.dbPassword = dbPassIn;
            this.dbName = dbNameIn;
            // Built once in the constructor, so an installFolder of C:\Flow gives
            // C:\Flow\Configurations\Web.Live.config.
            this.configFilePath = Path.Combine(this.installFolder, ConfigControl.ConnectionConfigFileName);
            this.userVariables = allowUserVariables;
        }

        public string GetConnectionString
        {
            get
            {
                // Each read opens a server connection through GetUtfVersion to choose utf8mb4 or
                // utf8 for the CharSet key.
                return this.GetConnString(DatabaseVersionHelper.GetUtfVersion(this.dbIP, this.dbPort, this.dbUser, this.dbPassword));
            }
        }

        private string GetConnString(string charSet, bool noDB = false)
        {
            string extraParam = userVariables ? "Allow User Variables=true;" : "";
            // With noDB set, the string leaves out both database and CharSet, so it only exercises
            // the server and login. The optional Allow User Variables key is appended in either
            // form.
            if (noDB) return string.Format("server={0};port={1};user id={2};password={3};Persist Security Info=True;pooling=true;respect binary flags=false;{4}", this.dbIP, this.dbPort, this.dbUser, this.dbPassword, extraParam);
            // For dbhost, port 3306, database flow and utf8mb4 this gives
            // server=dbhost;port=3306;...;database=flow;...;CharSet=utf8mb4;, with Allow User
            // Variables=true; placed just before CharSet when enabled.
            return string.Format("server={0};port={1};user id={2};password={3};database={4};Persist Security Info=True;pooling=true;respect binary flags=false;{6}CharSet={5};", this.dbIP, this.dbPort, this.dbUser, this.dbPassword, this.dbName, charSet, extraParam);
        }

        public ConnectionStrings GetConnectionStrings()
        {
            ConnectionStrings cs = null;
            try
            {
                cs = XmlHelper.Deserialize<ConnectionStrings>(this.configFilePath);
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("FlowInstaller", e.Message, EventLogEntryType.Error);
                this.HasError = true;
                this.ErrorDetails = string.Format("The installer was unable to find the configuration file at the location {0}{1} you defined duing installation setup. This step can be completed by manually finding the web.Live.config file and making the connection changes, or running the installer again and providing the correct path in the database configuration step.", this.installFolder, ConfigControl.ConnectionConfigFileName);
            }

            // Null here means deserialization failed, and HasError and ErrorDetails are set.
            return cs;
        }

        public void SaveConnectionStrings(ConnectionStrings cs)
        {
            try
            {
                XmlHelper.Serialize<ConnectionStrings>(cs, this.configFilePath, false);
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("FlowInstaller", e.Message, EventLogEntryType.Error);
                this.HasError = true;
                this.ErrorDetails = string.Format("The installer was unable to update the configuration file {0}{1}. This step can be completed by manually finding the file and making the connection changes, or running the installer again and providing the correct path in the database configuration step.", this.installFolder, ConfigControl.ConnectionConfigFileName);
            }
        }

        /// <summary>
        /// Compares parsed values, so key order, case, uid versus user id and differing logins are
        /// ignored. server=dbhost;port=3306;database=flow;uid=a matches
        /// Database=flow;Server=dbhost;Port=3306;user id=b. Two nulls count as equal; a single null
        /// does not.
        /// </summary>
        public bool IsSameDb(AddItem a, AddItem b)
        {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;
            var csb1 = new MySqlConnectionStringBuilder(a.ConnectionString);
            var csb2 = new MySqlConnectionStringBuilder(b.ConnectionString);
            return csb1.Database == csb2.Database && csb1.Server == csb2.Server && csb1.Port == csb2.Port;
        }

        public void WriteConnectionString()
        {
            var a = Assembly.GetExecutingAssembly();
            EventLog.WriteEntry("Web.Config", a.GetName().Name + ".Web.config");
            try
            {
                //Get connection Strings
                string CONFIGPATH = Path.Combine(this.installFolder, ConfigControl.ConnectionConfigFileName);
                ConnectionStrings cs = XmlHelper.Deserialize<ConnectionStrings>(CONFIGPATH);

                //if file exists write connection string
                if (cs != null)
                {
                    foreach (AddItem cst in cs.Items)
                    {
                        // Exact, case-sensitive matches on the template's placeholder text. For
                        // example, server=localhost;port=3306;database=database;user
                        // id=root;password=password with dbhost, port 3307 and database flow
                        // becomes server=dbhost;port=3307;database=flow before the login step.
                        // Values already changed from the placeholders are left as they are.
                        cst.ConnectionString = cst.ConnectionString.Replace("port=3306;", string.Format("port={0};", this.dbPort));
                        cst.ConnectionString = cst.ConnectionString.Replace("server=localhost", string.Format("server={0}", this.dbIP));
                        cst.ConnectionString = cst.ConnectionString.Replace("database=database;", string.Format("database={0};", this.dbName));
                        // Entries named BladeConnection keep their own user id and password; only
                        // their server, port and database are rewritten.
                        if (cst.Name != "BladeConnection")
                        {
                            cst.ConnectionString = cst.ConnectionString.Replace("user id=root", string.Format("user id={0}", this.dbUser));
                            cst.ConnectionString = cst.ConnectionString.Replace("password=password", string.Format("password={0}", this.dbPassword));
                        }
                    }

                    // The file is written only when deserialization produced a list.
                    XmlHelper.Serialize<ConnectionStrings>(cs, CONFIGPATH, false);
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("FlowInstaller", e.Message, EventLogEntryType.Error);
                this.HasError = true;
                this.ErrorDetails = string.Format("The installer was unable to find the configuration file at the location {0} you defined duing installation setup. This step can be completed by manually finding the web.Live.config file and making the connection changes, or running the installer again and providing the correct path in the database configuration step.", this.installFolder + @"\Configurations\Web.Live.config");
            }
        }

        public bool IsValidDatabase
        {
            get
            {
                bool valid = false;
                try
                {
                    // A true result means the server answered and the login was accepted; it does
                    // not show that dbName exists.
                    using (MySqlConnection conn = new MySqlConnection(GetConnString("", true)))
                    {
                        conn.Open();
                        valid = true;
                        conn.Close();
                    }
                }
                catch (MySqlException e)
                {
                    // The server error can arrive wrapped in another MySqlException, so the inner
                    // one is used to read the error number.
                    if (e.InnerException != null && e.InnerException is MySqlException) e = e.InnerException as MySqlException;
                    // Other error numbers leave ErrorDetails unchanged, while the property still
                    // returns false.
                    switch (e.Number)
                    {
                        case 0: //Cannot connect to server.
                            this.ErrorDetails = "Cannot connect to database server.";
                            break;
                        case 1045: //Invalid username/password, conection failed.
                            this.ErrorDetails = "Invalid username/password.";
                            break;
                    }
                } catch (Exception e) {
                    this.ErrorDetails = e.Message;
                }

                return valid;
            }
        }
    }

    [XmlRoot(ElementName = "add")]
    public class AddItem
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "connectionString")]
        public string ConnectionString { get; set; }
        [XmlAttribute(AttributeName = "providerName")]
        public string ProviderName { get; set; }
    }

    /// <summary>
    /// Each add child of the connectionStrings root becomes one AddItem in Items, in file order.
    /// </summary>
    [XmlRoot(ElementName = "connectionStrings")]
    public class ConnectionStrings
    {
        [XmlElement(ElementName = "add")]
        public List<AddItem> Items { get; set; }
    }
}
