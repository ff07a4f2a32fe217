/*
 * Splits the FlowConnection connection string into location, database, login and password once, in
 * the constructor. Setting the properties afterwards changes only this object.
 */
using MySql.Data.MySqlClient;
using Flow.Common;

namespace Flow.FlowCode.Preferences
{
    /// <summary>
    /// The server, database, login and password of the FlowConnection connection string.
    /// </summary>
    public class DBConnectionItems
    {
        public DBConnectionItems()
        {
            var csb = new MySqlConnectionStringBuilder(QuickDataHelper.GetDBConnectionString("FlowConnection"));
            // Port 3306, MySQL's default, is left off: server db1 on port 3307 gives "db1:3307",
            // and on 3306 just "db1".
            DBLocation = csb.Port == 3306 ? csb.Server : csb.Server + ":" + csb.Port;
            DBName = csb.Database;
            DBLogin = csb.UserID;
            DBPassword = csb.Password;
        }

        public string DBLocation { get; set; }
        public string DBName { get; set; }
        public string DBLogin { get; set; }
        public string DBPassword { get; set; }
    }
}
