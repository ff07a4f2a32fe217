/*
 * Shows the master schedule to logged-in users with the access code shown. On first load the
 * preview opens on today; it loads for a channel id above zero, is hidden otherwise, and reloads
 * whenever the preview reports a change.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;

namespace Flow
{
    public partial class ScheduleMaster : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Flow.Common.UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "ALLUSR");

            FlowCode.TalmeviaHelper.SetTitle("Master Schedule", Page);
            
            if (!IsPostBack)
            {
                schd_preview.SetViewingDate(DateTime.Today);
                
            }
            // Attached on every request, because handlers added in code do not survive from one
            // request to the next.
            schd_preview.ScheduleChanged += new Controls.Talmevia_StandardScheduleView_V2.ScheduleChangedEventHandler(SchdPreviewScheduleChanged);
            
        }
        
        private void SchdPreviewScheduleChanged(object sender, EventArgs e)
        {
            schd_preview.LoadCalendar();
        }

        protected void FCS1_OnChannelChanged(object sender, Flow.Controls.ChannelChangedEventArgs e)
        {
            if (e.ChannelId > 0)
            {
                fld_scheduleCalendar.Visible = true;
                schd_preview.LoadCalendar();
            }
            else
            {
                fld_scheduleCalendar.Visible = false;
            }
        }
    }
}
