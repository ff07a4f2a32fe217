using System;
using System.Web;
using Flow.Common;

namespace Flow.Data
{
    public abstract class BaseDAO : BaseMySqlDAO
    {
        private int? _userId = null;
        protected const string NewIdSql = "SELECT LAST_INSERT_ID();";
        /// <summary>
        /// The current user ID.  If not set, grab from the session.  
        /// May be unavailable in some cases, e.g. scheduled running of media ops/DD.
        /// </summary>
        public int UserId
        {
            get
            {
                if (_userId.HasValue)
                {
                    return _userId.Value;
                }
                // Without an explicit value this reads the session on every call, so outside a web
                // request it depends on HttpContext.Current and its session being present; a
                // missing "uID" converts to 0.
                return Convert.ToInt32(HttpContext.Current.Session["uID"]);
            }
            set
            {
                _userId = value;
            }
        }

        protected void ReportError(Exception ex, string errorMsg)
        {
            ErrorHelper.ReportError(ex, errorMsg + " " + ex.ToString());
        }

        protected void AddAuditItem(AuditHelper.AuditType type, string message)
        {
            AddAuditItem(0, type, message);
        }

        /// <summary>
        /// The userId argument is not passed on: AddEntry records the session's user, the one every
        /// caller passes, and 0u is the related record. Both overloads record the same thing.
        /// </summary>
        protected void AddAuditItem(int userId, AuditHelper.AuditType type, string message)
        {
            //Scrub '\' from the message and replace with a '/'.
            message = message.Replace('\\', '/');
            AuditHelper.AddEntry(AuditHelper.AuditClass.General, type, message, 0u);
        }

        protected int GetUserId()
        {
            return Convert.ToInt32(HttpContext.Current.Session["uID"]);
        }

        public static string sWHERE = "WHERE";
        public static string sAND = "AND";
        protected string AuditMessage = "";

        protected string ApplyBold(string s)
        {
            return FlowFunctions.ApplyBold(s);
        }

        protected string ApplyBold(int i)
        {
            return FlowFunctions.ApplyBold(i);
        }

        protected string ApplyBold(uint i)
        {
            return FlowFunctions.ApplyBold(Convert.ToString(i));
        }

        protected string ApplyBold(string s, bool doHtmlEncode)
        {
            return FlowFunctions.ApplyBold(s, doHtmlEncode);
        }

        /// <summary>
        /// Convert a value to a nullable value if it's null, so it can be saved to a database.
        /// </summary>
        protected object GetNullableValue(object value, object defaultValue)
        {
            return FlowFunctions.GetNullableValue(value, defaultValue);
        }

        /// <summary>
        /// hubId is formatted straight into the SQL text, which is acceptable only because it is an
        /// int. Rows with a NULL hubID match every hub.
        /// </summary>
        public static string GetHubClause(string prefix, string tableAlias, int hubId)
        {
            if (string.IsNullOrWhiteSpace(tableAlias))
            {
                // Produces e.g. "AND (`hubID`= 3 OR `hubID` IS NULL)" for prefix "AND" and hubId
                // 3.
                return string.Format("{1} (`hubID`= {0} OR `hubID` IS NULL)", hubId, prefix);
            }
            else
            {
                // Produces e.g. "WHERE (a.`hubID` = 3 OR a.`hubID` IS NULL)" when the alias is
                // "a".
                return string.Format("{1} ({2}.`hubID` = {0} OR {2}.`hubID` IS NULL)", hubId, prefix, tableAlias);
            }
        }
    }
}
