using System;
using System.Web;
using System.Web.SessionState;
using Flow.FlowCode;
using Flow.Common;

namespace Flow
{
    /// <summary>
    /// Summary description for GetResourceImage
    /// </summary>
    public class GetResourceImage : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            int resourceID = 0;
            string resourceName = "";
            try
            {
                resourceID = int.Parse(request.Params["id"]);
                resourceName = request.Params["rn"];
            }
            catch
            {
                resourceID = 0;
                resourceName = "";
            }

            try
            {
                if (resourceID > 0 && request["type"] == "scene")
                {
                    ResourceImageDAO resourceImageDAO = new ResourceImageDAO();

                    byte[] b = resourceImageDAO.GetThumbnail(resourceName, resourceID);

                    if (b != null && b.Length > 0) b = ImageHelper.ConvertToPng(b);

                    if (b != null && b.Length > 0)
                    {
                        response.ClearContent();
                        response.StatusCode = 200;
                        response.ContentType = "image/png";
                        response.BinaryWrite(b);
                    }
                }
                else
                {
                    response.StatusCode = 400;
                    response.End();
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Response.End above: the 400 stands (the abort goes on after this block).
            }
            catch (Exception)
            {
                response.StatusCode = 500;
                response.End();
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
