/*
 * Shows a maintenance-plan notice from Serial: expired, expiring today, or expiring within 30
 * days. In every other case the fieldset is hidden. The public Width field is applied as inline
 * style on each load, even when the fieldset is hidden.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Flow.Common;

namespace Flow.Controls.Maintenance
{
    public class Maintenance : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl maintFieldset;
        protected System.Web.UI.WebControls.Label lbl_maintenanceDetails;
        protected Telerik.Web.UI.RadToolTip tt_maintenanceMessage;

        public Unit Width = new Unit(310, UnitType.Pixel);
        protected void Page_Load(object sender, EventArgs e)
        {
            Serial serial = new Serial();

            if (serial.SerialExpires)
            {
                // This check runs before the same-day check, so an expiry at 08:00 today, seen at
                // 10:00, shows the expired message.
                if (serial.SerialExpiry < DateTime.Now)
                {
                    lbl_maintenanceDetails.Text = "Your maintenance plan has expired!";
                }
                else if (serial.SerialExpiry.Date == DateTime.Today)
                {
                    lbl_maintenanceDetails.Text = "Your maintenance plan is expiring today!";
                }
                else if (serial.SerialExpiry < DateTime.Now.AddDays(30))
                {
                    // TimeSpan.Days truncates, so 29.6 days left shows 29, and an expiry tomorrow
                    // less than 24 hours away shows 0 days.
                    lbl_maintenanceDetails.Text = string.Format(@"Your maintenance plan expires in {0} days.", ((serial.SerialExpiry - DateTime.Now).Days));
                }
                else
                {
                    maintFieldset.Visible = false;
                }
            }
            else
            {
                 maintFieldset.Visible = false;
            }

            maintFieldset.Style["width"] = Width.ToString();
        }
    }
}
