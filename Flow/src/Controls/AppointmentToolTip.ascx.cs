/*
 * Renders the hover tooltip for a Telerik scheduler appointment. Setting TargetAppointment runs
 * Setup at once. Setup reads the first resource key as a TalmeviaType, stores the resource id and
 * whether the resource is a program, and sets up the tag viewer when that type has a tag table. At
 * pre-render, LoadItems fills the title and time labels, builds label/value pairs from appointment
 * attributes, program data and client data, and binds them to the repeater, whose row handler
 * writes each pair into its labels. TargetAppointment must be set before pre-render.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Flow.FlowCode;
using Telerik.Web.UI;
using Flow.FlowCode.Tag;
using Flow.Common;
using Flow.Controls.Tags;

namespace Flow.Controls
{
    public class AppointmentToolTip : System.Web.UI.UserControl
    {
        protected Label lblTitle;
        protected Label lblTime;
        protected Repeater repeatItems;
        protected Panel dynamicFields;
        protected TagViewer tagsView;
        protected Label lblModifier;

        /// <summary>
        /// Keeps only the part of the appointment ID before the first underscore, so "42_3" gives
        /// 42. If that part is not numeric, Convert.ToInt32 throws a FormatException.
        /// </summary>
        private int aptID
        {
            get
            {
                string id = apt.ID.ToString();

                // used to handle IDs for Octopus
                if (id.Contains("_"))
                {
                    id = id.Split('_')[0];
                }

                return Convert.ToInt32(id);
            }
        }

        /// <summary>
        /// A value of zero or less makes Rebind skip LoadItems, so the labels and repeater stay
        /// unfilled.
        /// </summary>
        private int resourceID;
        private bool isProgram;
        private bool hasDynamicFields;

        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        private Appointment apt;
        /// <summary>
        /// The setter calls Setup straight away, so assigning null throws ArgumentNullException.
        /// </summary>
        public Appointment TargetAppointment
        {
            get { return apt; }
            set
            {
                apt = value;
                Setup();
            }
        }

        private void Setup()
        {
            if (apt == null)
            {
                throw new ArgumentNullException("apt", "The TargetAppointment must be set in the tooltip.");
            }

            // Requires at least one resource; its key selects the TalmeviaType and the supported
            // tag table.
            var res = (TalmeviaType)Convert.ToInt32(apt.Resources[0].Key);
            // Setup computes the program flag here, and LoadItems and the tag viewer's schedule id
            // both depend on it.
            isProgram = (res == TalmeviaType.Programs);
            resourceID = Convert.ToInt32(apt.Attributes["ResourceID"]);

            // Tag value-related control setup
            TagValueDAO.SupportedTable table = TagValueDAO.GetTable(res);
            // Only resource types that map to a tag table get the dynamic fields panel and the tag
            // viewer settings below.
            hasDynamicFields = (table != TagValueDAO.SupportedTable.None);

            Panel panel = FindControl("dynamicFields") as Panel;
            if (panel != null)
            {
                panel.Visible = hasDynamicFields;
            }

            if (hasDynamicFields)
            {
                tagsView.RecordId = resourceID;
                tagsView.SelectedTable = table;
                // Programs pass schedule id 0, while other resources pass the numeric appointment
                // id from aptID.
                tagsView.ScheduleId = (isProgram ? 0 : aptID);
            }
        }

        /// <summary>
        /// Loading waits until pre-render so that it runs after TargetAppointment has been assigned
        /// during earlier page events.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Rebind();
        }

        private void Rebind()
        {
            if (resourceID > 0)
            {
                LoadItems(resourceID);
            }
        }

        /// <summary>
        /// Times with seconds use the long format, so 14:30:15 keeps its seconds, while 14:30:00
        /// uses the short form; both follow the current culture.
        /// </summary>
        private string GetTimeString(DateTime time)
        {
            if(time.Second > 0)
            {
                return time.ToLongTimeString();
            }
            else
            {
                return time.ToShortTimeString();
            }
        }

        private void LoadItems(int resourceID)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();

            // Add Items
            #region Custom Attr
            string title = apt.Subject;

            if (!string.IsNullOrWhiteSpace(apt.Attributes["Rating"]))
            {
                // With Subject "News", Rating "PG" and IsLive true, the encoded title becomes
                // "News (PG) (LIVE)".
                title = string.Format("{0} ({1})", title, apt.Attributes["Rating"]);
            }

            if (Convert.ToBoolean(apt.Attributes["IsLive"]))
            {
                title += " (LIVE)";
            }

            lblTitle.Text = HttpUtility.HtmlEncode(title);

            string timeStr = string.Format("{0} - {1}",
                GetTimeString(apt.Start),
                GetTimeString(apt.End)
                );

            // Whole minutes rounded by Math.Round, which rounds halves to even, so 90.5 minutes
            // shows as 90.
            string durationStr = Convert.ToString(Math.Round((apt.End - apt.Start).TotalMinutes));

            // Tapes / programs need to display time as starttime - expiry
            if (apt.Resources.Count > 0)
            {
                // When the resource type turns off end-time display, the label shows the start
                // time, followed by the Expiry time if that attribute exists, instead of start -
                // end.
                if (!ResourceItemSource.EndTimeDisplay[Convert.ToInt32(apt.Resources[0].Key)])
                {
                    timeStr = GetTimeString(apt.Start);
                    if (apt.Attributes["Expiry"] != null)
                    {
                        DateTime expiryDate = Convert.ToDateTime(apt.Attributes["Expiry"]);
                        timeStr = timeStr + " - " + GetTimeString(expiryDate);
                    }
                }
            }
            lblTime.Text = timeStr;

            if(isProgram)
            {
                ProgramDAO pdao = new ProgramDAO();
                Program p = pdao.GetProgram(resourceID);
                if(p != null)
                {
                    // Duration and the name fields appear only for programs whose record is found.
                    items.Add("Duration", durationStr);

                    if(!string.IsNullOrEmpty(p.ShortName))
                    {
                        items.Add("Short Name", p.ShortName);
                    }
                    if(!string.IsNullOrEmpty(p.NameLine1))
                    {
                        items.Add("Line 1", p.NameLine1);
                    }
                    if(!string.IsNullOrEmpty(p.NameLine2))
                    {
                        items.Add("Line 2", p.NameLine2);
                    }
                    if (!string.IsNullOrEmpty(p.Hashtag))
                    {
                        items.Add("Hashtag", p.Hashtag);
                    }
                }
            }

            string tagTime = string.Empty;
            if (apt.Attributes["TagTime"] != null)
            {
                // This is the time that was stored with the tag explictly in the DB
                tagTime = this.GetTimeString(Convert.ToDateTime(apt.Attributes["TagTime"]));
            }

            if (!string.IsNullOrWhiteSpace(tagTime))
            { 
                // Dictionary.Add throws on a duplicate key, but each key is added at most once in
                // this method.
                items.Add("Tag Time", tagTime);
            }

            string countdownTo = string.Empty;
            if (apt.Attributes["CountdownTo"] != null)
            {
                DateTime cd = Convert.ToDateTime(apt.Attributes["CountdownTo"]);
                countdownTo = cd.ToShortDateString() + " " + this.GetTimeString(cd);

            }

            if (!string.IsNullOrWhiteSpace(countdownTo))
            { 
                items.Add("Countdown To", countdownTo);
            }

            string recRule = string.Empty;
            // A rule is translated only for recurring appointments whose RecurrenceRule attribute
            // is non-empty.
            if (apt.RecurrenceState != RecurrenceState.NotRecurring && apt.Attributes["RecurrenceRule"] != null)
            {
                string rr = apt.Attributes["RecurrenceRule"].ToString();

                if (rr != "")
                {
                    RecurrenceRuleTranslator t = new RecurrenceRuleTranslator(rr, false);
                    recRule = t.ToString();
                }
            }

            if (!string.IsNullOrWhiteSpace(recRule))
            {
                items.Add("Recurs", recRule);
            }
            #endregion


            string clientStr = "";

            // No sponsor id means spot break
            if (apt.Attributes["SponsorId"] != null)
            { 
                ClientDAO cdao = new ClientDAO();
                Client c = cdao.GetClient(Convert.ToInt32(apt.Attributes["SponsorId"]));
                // A client with Name X and Code Y shows as "X (Y)", and a blank code leaves just
                // the name.
                clientStr = string.Format("{0}{1}", c.Name, string.IsNullOrWhiteSpace(c.Code) ? "" : " (" + c.Code + ")");
                items.Add("Client", clientStr);
            }

            // Add last modified tag
            string mod = (apt.Attributes["UserModifiedName"]).ToString();
            // A blank modifier name is shown as "automation", and the text is HTML-encoded.
            lblModifier.Text = "Last modified by " + HttpUtility.HtmlEncode(!string.IsNullOrWhiteSpace(mod) ? mod : "automation");

            // finalize and render
            repeatItems.DataSource = items;
            repeatItems.DataBind();
        }

        protected void RepeatItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Each row takes its name and value from one dictionary pair, and both are passed
            // through GenerateWebText before display.
            KeyValuePair<string, string> pair = (KeyValuePair<string, string>)e.Item.DataItem;
            Label lblName = e.Item.FindControl("lblName") as Label;
            lblName.Text = FlowFunctions.GenerateWebText(pair.Key);
            Label lblValue = e.Item.FindControl("lblValue") as Label;
            lblValue.Text = FlowFunctions.GenerateWebText(pair.Value);
        }
    }
}
