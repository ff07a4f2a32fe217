using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace Flow.Tests
{
    /// <summary>A request context with a session, as the code behind the pages expects.</summary>
    public static class TestWeb
    {
        public static HttpContext NewContext(string url = "http://127.0.0.1/default.aspx", string query = "")
        {
            var context = new HttpContext(new HttpRequest("default.aspx", url, query), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            return context;
        }

        /// <summary>Runs a statement with its values as @p0, @p1, ... on the test database; gives the new row's id.</summary>
        public static int Insert(string sql, params object[] values)
        {
            using (var conn = Flow.Common.QuickDataHelper.GetMySqlServerDBConnection())
            using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                cmd.ExecuteNonQuery();
                return (int)cmd.LastInsertedId;
            }
        }

        /// <summary>The rows a query with one value, @id, gives on the test database.</summary>
        public static List<object[]> Rows(string sql, int id)
        {
            var rows = new List<object[]>();
            using (var conn = Flow.Common.QuickDataHelper.GetMySqlServerDBConnection())
            using (var cmd = new MySql.Data.MySqlClient.MySqlCommand(sql, conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                conn.Open();
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
            }
            return rows;
        }
    }
}
