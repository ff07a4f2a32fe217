/*
 * Script-callable ASMX service reporting a status summary: GetSummary refreshes the DAO's counts,
 * then wraps the good and error counts in a UtilityStatusSummary.
 */
using System.ComponentModel;
using System.Web.Script.Services;
using System.Web.Services;
using Flow.Common;
using Flow.Data;

namespace Flow.WebService
{
    [WebService(Namespace = "http://flowservices.example/Flow/WebServices/UtilityStatus/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [ScriptService]
    public class UtilityStatusSummaryService : System.Web.Services.WebService
    {
        private readonly UtilityStatusDAO uDAO;

        public UtilityStatusSummaryService()
        {
            uDAO = new UtilityStatusDAO();
        }


        [WebMethod]
        public UtilityStatusSummary GetSummary()
        {
            // Called before reading GoodCount and ErrorCount so each response reflects a fresh
            // refresh.
            uDAO.RefreshCounts();
            return new UtilityStatusSummary(uDAO.GoodCount, uDAO.ErrorCount);
        }
    }
}
