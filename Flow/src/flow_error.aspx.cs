/*
 * Error page that reports the last server exception and shows a message about it. The exception is
 * unwrapped from HttpUnhandledException, its Data entries are folded into a title, and it is
 * reported through ErrorHelper; if reporting fails, logFailed is set and LogFailedPanel is shown.
 * Full messages and traces appear only for local requests, while remote requests see a general
 * message that wraps the exception.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Flow.Common;
using Flow.FlowCode;

namespace Flow
{
    public partial class ErrorHandler : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Exception ex1 = Server.GetLastError();
            bool logFailed = false;

            try 
            {
                TalmeviaHelper.SetTitle("Error Reporting", Page);
            }
            catch (MySql.Data.MySqlClient.MySqlException)  // problems accessing our database - probably a down condition; don't report as we would loop
            {
            }

            // ASP.NET wraps page exceptions in HttpUnhandledException; one level is removed so the
            // underlying cause is reported.
            if (ex1 is System.Web.HttpUnhandledException && ex1.InnerException != null)
            {
                ex1 = ex1.InnerException;
            }

            string errorTitle = "Error Data ";
            if (ex1 != null)
            {
                // Each Data entry is appended as " => key: value ", so a single entry Id=5 gives
                // "Error Data  => Id: 5 ".
                foreach (System.Collections.DictionaryEntry item in ex1.Data)
                    errorTitle += string.Format(" => {0}: {1} ", item.Key, item.Value);
            }

            if (ex1 != null)
            {
                try
                {
                    ErrorHelper.ReportError(ex1, errorTitle);
                }
                catch
                {
                    logFailed = true;
                }
                finally
                {
                    // The error is cleared whether or not reporting succeeded.
                    Server.ClearError();
                }

                String errorMessage;
                errorMessage = "A problem has occurred in the web site. ";
                if (logFailed == false)
                {
                    errorMessage += "An administrator can access details of the error in the Error Log Report.";
                }

                if (ex1.InnerException != null)
                {
                    innerTrace.Text = ex1.InnerException.StackTrace;
                    // The inner message and trace are filled in for every request, but the panel
                    // showing them is visible only for local requests.
                    InnerErrorPanel.Visible = Request.IsLocal;
                    innerMessage.Text = ex1.InnerException.Message;
                }

                if (Request.IsLocal)     // Only show the real exception information for local requests
                {
                    exTrace.Visible = true;
                }
                else
                {
                    // For remote requests the exception is replaced by a new one carrying the
                    // general message. exMessage then shows that text, and exTrace gets the new
                    // exception's trace, which is null because it was never thrown.
                    ex1 = new Exception(errorMessage, ex1);
                }

                exMessage.Text = ex1.Message;
                exTrace.Text = ex1.StackTrace;
                LogFailedPanel.Visible = logFailed;
            }
            else
            {
                exMessage.Text = "No error found.";
            }
        }
    }
}
