using System;
using System.Web.UI.WebControls;
using Flow.FlowCode;
using Flow.Common;

namespace Flow.Controls
{
    public partial class Flow_ChannelSelector : System.Web.UI.UserControl
    {
        #region Public Event Handling
        // event handling
        public event ChannelChangedEventHandler ChannelChanged;
        /// <summary>
        /// Returns "" when nothing is selected.
        /// </summary>
        public string CurrentChannelName
        {
            get
            {
                return drp_channel.SelectedItem == null ? "" : drp_channel.SelectedItem.Text;
            }
        }

        public enum ChannelListType
        {
            /// <summary>
            /// Gets all channels in the list
            /// </summary>
            ALL,

            /// <summary>
            /// Gets all channels in the list with color
            /// set to red if there's a collision
            /// </summary>
            COLLISION
        }

        /// <summary>
        /// Defaults to the full list without collision colouring.
        /// </summary>
        private ChannelListType _listType = ChannelListType.ALL;
        public ChannelListType ListType
        {
            get { return _listType; }
            set { _listType = value; }
        }

        private bool _useSessionChannel = true;
        public bool UseSessionChannel
        {
            get { return _useSessionChannel; }
            set { _useSessionChannel = value; }
        }

        #endregion

        #region GUI events

        /// <summary>
        /// The list is cleared and rebuilt on every request, so the posted selection is read first
        /// and put back afterwards.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            string currentSelection = "0";
            if (this.IsPostBack)
                currentSelection = drp_channel.SelectedValue;

            loadChannelDropDown();

            if (!this.IsPostBack)
            {
                // The session channel is applied only on first load. Postbacks keep whatever the
                // user picked.
                if (this.UseSessionChannel)
                {
                    selectSessionChannel();
                }
                drp_channel.Focus();
            }
            else
                drp_channel.SelectedValue = currentSelection;
        }

        /// <summary>
        /// A missing or unknown session value falls back to the pick entry and raises no event. The
        /// session is overwritten in both cases.
        /// </summary>
        protected void selectSessionChannel()
        {
            bool changedMade = false;
            string currentChannel = "0";
            currentChannel = Convert.ToString(Session["currentChannel"] ?? "");

            // A missing session value becomes "", which finds no item.
            ListItem foundChannel = drp_channel.Items.FindByValue(currentChannel);
            if (foundChannel == null)
            {
                // reset to (pick anothing channel)
                currentChannel = ChannelDAO.PickChannelValue.ToString();
                changedMade = false; // this type of change we don't want event to throw or session to get set
            }
            else
                changedMade = true;


            // Save the session value
            Session["currentChannel"] = currentChannel;

            // set the select type
            drp_channel.SelectedValue = currentChannel;
            // Assumes the pick entry is always in the list, which both branches of
            // loadChannelDropDown guarantee.
            string currentChannelName = drp_channel.SelectedItem.Text;

            // only do event if the channel is actually a channel
            if (changedMade)
                OnChannelChanged(new ChannelChangedEventArgs(Convert.ToInt32(currentChannel), currentChannelName));
        }

        /// <summary>
        /// Both list types put the pick entry first. ALL fills from SQL; COLLISION builds from the
        /// hub's channel list and highlights channels that have collisions.
        /// </summary>
        protected void loadChannelDropDown()
        {
            //Set up everything
            string drpSQL = ChannelDAO.DropDownChannelSQL;
            ChannelDAO dao = new ChannelDAO();
            
            //Clear Channel Dropdown
            drp_channel.Items.Clear();

            switch(ListType)
            {
                //Current functionality, all channels
                case Flow_ChannelSelector.ChannelListType.ALL:
                    TalmeviaHelper.PopulateDropDown(ref drp_channel, drpSQL, "name", "id", ChannelDAO.PickChannelText, ChannelDAO.PickChannelValue.ToString());
                    break;

                //Collision Report, only return channels with color-coded collisions
                case Flow_ChannelSelector.ChannelListType.COLLISION:
                    //Populate down and add the first item
                    var initial_channels = dao.GetChannelList(FlowUser.CurrentUserHubId);
                    ListItem cs = new ListItem(ChannelDAO.PickChannelText, ChannelDAO.PickChannelValue.ToString());
                    drp_channel.Items.Add(cs);
					
					//Loop through all the channels we got, generate a list item, and add the requisite colors
                    foreach (var item in initial_channels)
                    {
                        cs = new ListItem(item.Name, item.Id.ToString());
                        if (item.Collision == true)
                        {
                            cs.Attributes.Add("style", "color: white; background-color: #F33B00;");
                        }
                        drp_channel.Items.Add(cs);
                    }
                    
                    //Data bind to finalize everything
                    drp_channel.DataBind();
                    break;
            }
        }

        /// <summary>
        /// The session is updated only when UseSessionChannel is set, but the event is raised
        /// either way, including for the pick entry's value.
        /// </summary>
        protected void drp_channel_channelChange(object sender, EventArgs e)
        {
            // get the currently selected channel name/vlaue
            string currentChannel = drp_channel.SelectedValue;
            string currentChannelName = drp_channel.SelectedItem.Text;

            // store info in session for other pages
            if (this.UseSessionChannel)
                Session["currentChannel"] = currentChannel;

            // this fires the event so that any other info that uses the channel changes too
            OnChannelChanged(new ChannelChangedEventArgs(Convert.ToInt32(currentChannel), currentChannelName));
        }

        #endregion

        #region Event Handling

        protected virtual void OnChannelChanged(ChannelChangedEventArgs e)
        {
            // Raised only when a handler is attached.
            if (ChannelChanged != null) ChannelChanged(this, e);
        }

        #endregion
    }
}
