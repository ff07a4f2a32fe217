/*
 * Lists schedule collisions for a chosen channel and previews the schedule around the selected
 * collision. Choosing a channel in the channel selector sets the collision data source parameters,
 * shows the controls and points the preview at the current time. Picking a collision reads the
 * start time and resource type stored as item attributes by listCollision_ItemDataBound and moves
 * the preview there, showing the Program resource plus the collision's type. A schedule change in
 * the preview re-runs the data source and rebinds the list.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Flow.FlowCode;
using Flow.Common;
using System.Web.Configuration;
using Telerik.Web.UI;

namespace Flow
{
    public partial class flow_collisionManagement : System.Web.UI.Page
    {
        /// <summary>
        /// Resource type that is always in the preview's view list; when the selected type equals
        /// it, it is listed only once.
        /// </summary>
        protected const String ProgramGroup = "Program";

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The returned access flag is not used on this page.
            UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "INFADM");
            TalmeviaHelper.SetTitle("Collision Management", Page);

            String resType;

            // If nothing has been selected, default to the Program resource
            if (listCollisions.SelectedItem != null)
            {
                resType = listCollisions.SelectedItem.Attributes["resType"];
            }
            else
            {
                resType = ProgramGroup;
            }

            // A selected type of Room gives "Program,Room", while Program gives just "Program".
            schd_preview.ResourceViewList = resType == ProgramGroup ? ProgramGroup : ProgramGroup + "," + resType;
        }

        //FOR SCHEDULE COLLISIONS
        protected void listCollision_ItemDataBound(object sender, RadListBoxItemEventArgs e)
        {
            DataRowView dr = (DataRowView)e.Item.DataItem;
            String res = dr["resourceTypeName"].ToString();
            String name1 = dr["name1"].ToString();
            String name2 = dr["name2"].ToString();
            // The value is the collision id and the text reads like "Room: A / B". The startDate
            // and resType attributes carry the row's data to the selection handler.
            e.Item.Value = dr["id"].ToString();
            e.Item.Text = String.Format("{0}: {1} / {2}", res, name1, name2);
            e.Item.Attributes.Add("startDate", dr["startTime"].ToString());
            e.Item.Attributes.Add("resType", res);
        }

        protected void listCollision_SelectedIndexChanged(object sender, EventArgs e)
        {
            String resType = listCollisions.SelectedItem.Attributes["resType"];
            // startDate holds the row's startTime as text, and it is parsed back here using the
            // server's current culture.
            DateTime dt = Convert.ToDateTime(listCollisions.SelectedItem.Attributes["startDate"]);
            // TinySchedulePreview derives the date and time window to show from the collision's
            // start.
            TinySchedulePreview tsp = new TinySchedulePreview(dt);

            schd_preview.SetViewingDate(tsp.StartDate);
            schd_preview.SetViewingTime(tsp.StartTime, tsp.EndTime);
            lblScheduleDate.Text = String.Format("{0} {1}", dt.ToLongDateString(), dt.ToShortTimeString()).ToUpper();
            schd_preview.ResourceViewList = resType == ProgramGroup ? ProgramGroup : ProgramGroup + "," + resType;
            schd_preview.LoadCalendar();
        }

        //Channel Selector-specific callback
        protected void FCS1_OnChannelChanged(object sender, Flow.Controls.ChannelChangedEventArgs e)
        {
            // A channel id of 0 or less hides the controls.
            if (e.ChannelId > 0)
            {
                panelControls.Visible = true;
                listCollisions.Focus();
                legendControls.InnerHtml = "Collisions for " + e.ChannelName;

                // Clearing first makes a new channel replace the old parameters instead of adding
                // duplicates; allowed collisions are excluded.
                CollisionDataSource.SelectParameters.Clear();
                CollisionDataSource.SelectParameters.Add("channelId", System.Data.DbType.Int32, System.Convert.ToString(e.ChannelId));
                CollisionDataSource.SelectParameters.Add("includeAllowed", System.Data.DbType.Boolean, System.Convert.ToString(false));

                // With no collision chosen yet, the preview opens on the current time and shows
                // only the Program resource.
                DateTime dt = System.DateTime.Now;
                TinySchedulePreview tsp = new TinySchedulePreview(dt);
                schd_preview.SetViewingDate(tsp.StartDate);
                schd_preview.SetViewingTime(tsp.StartTime, tsp.EndTime);
                lblScheduleDate.Text = String.Format("{0} {1}", dt.ToLongDateString(), dt.ToShortTimeString()).ToUpper();
                schd_preview.ResourceViewList = ProgramGroup;
                schd_preview.LoadCalendar();
            }
            else
            {
                panelControls.Visible = false;
            }
        }

        /// <summary>
        /// Re-runs the collision query and rebinds the list so it reflects the changed schedule.
        /// </summary>
        protected void scheduleView_ScheduleChanged(object sender, EventArgs e)
        {
            CollisionDataSource.Select();
            listCollisions.DataBind();
        }
    }
}
