using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Flow.FlowCode;
using Flow.FlowCode.Dashboard;
using Flow.Common;


namespace Flow
{
    public partial class flow_home : System.Web.UI.Page
    {
        /// <summary>
        /// Runs on every request, including timer postbacks, so the channel status at the end is
        /// rebuilt on each one.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // this isn't a full security check - it just redirects the user if they're not admin
            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "ALLUSR");

            TalmeviaHelper.SetTitle("Dashboard", this.Page);

            // Link columns and the timer interval are set only on first load. The interval
            // preference is in seconds with a 2000 ms floor, so 5 gives 5000 ms and 0 or 1 gives
            // 2000 ms.
            if (!IsPostBack)
            {
                try
                {
                    //Firstly, lets generate our links
                    
                    lbl_col1.Text = GetLinks(DashboardColumn.A);
                    lbl_col2.Text = GetLinks(DashboardColumn.B);

                }
                catch (Exception ex)
                {
                    //If we have an issue, we wana rethrow it
                    throw ex;
                }

                // set the timer interval
                timerRefresh.Interval = Math.Min(Math.Max(TalmeviaPreferencesStatic.PreferenceInt("ChannelStatusRefresh") * 1000, 2000), int.MaxValue);
            }

            // update channelstatus
            RefreshChannelStatus();
        }

        /// <summary>
        /// Gets elements for the dashboard for the designated column
        /// </summary>
        /// <param name="col">Column to generate the data from</param>
        /// <returns></returns>
        private string GetLinks(DashboardColumn col)
        {
            // Builds one fieldset per group. Groups with no items produce no markup at all, so an
            // empty result string is possible.
            TalmeviaDashboard dashboard = new TalmeviaDashboard();
            List<DashboardGroupItem> groups = dashboard.GetGroups(col);
            
            //Headings for each fieldset, and the end of the fieldset
            string pre = "<fieldset class=\"oneThird\" ><legend>{0}</legend>";
            string post = "</fieldset>";

            //This will be our return string at the end of the method
            StringBuilder ret = new StringBuilder();

            //Use a variable to represent the list, to lessen the overhead of dot-referencing
            List<DashboardItem> items;

            //Iterate through the groups
            foreach (DashboardGroupItem group in groups)
            {
                //Populate the items, sort them, ToList them, then calc just how many you have
                items = group.Items.OrderBy(i=>i.Order).ToList();

                //Only add the pre tag if there are any items
                if (items.Count > 0)
                {
                    // The fieldset is opened only inside the non-empty branch and closed at the
                    // end of it, so every legend gets a matching closing tag.
                    ret.Append(String.Format(pre, group.Name));  //Add the fieldset + legend
                    // Links come out in ascending Order, not in the order the group holds them.
                    foreach (DashboardItem item in items)
                    {
                        // this will return a single link.
                        ret.Append(
                            String.Format(
                                "<div style=\"padding:2px 0\"><a href=\"{0}\"><img src=\"images/icons/{1}\" align=\"absmiddle\" border=\"0\" height=\"32\" hspace=\"10\">&nbsp;{2}</a></div>",
                                item.Link, item.Icon, item.Name)
                            );
                    }
                    ret.Append(post);
                }
            }
            return ret.ToString();
        }


        #region Channel Status box
        protected void timerRefresh_Tick(object sender, EventArgs e)
        {
            RefreshChannelStatus();
        }

        /// <summary>
        /// Rebuilds the status markup from scratch and replaces the label text, so repeated calls
        /// never accumulate images. A hub with no channels leaves the label empty.
        /// </summary>
        private void RefreshChannelStatus()
        {
            ChannelDAO dao = new ChannelDAO();
            StringBuilder status = new StringBuilder();

            List<Channel> output = dao.GetChannelList(FlowUser.CurrentUserHubId);
            // One on-air or off-air image per channel, in the order the list returns them.
            foreach (Channel oneChannel in output)
            {
                // reset the value
                String onAirImg = (oneChannel.Online ? "on_air_on.png" : "on_air_off.png");
                //Wrapped up in a link now to the subformat function
                status.Append(TalmeviaHelper.SubFormat(onAirImg, "", oneChannel.Name, 32));
            }

            // set channel status now
            lbl_channelControl.Text = status.ToString();
        }

        #endregion

    }
}
