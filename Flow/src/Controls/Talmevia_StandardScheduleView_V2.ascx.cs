/*
 * Hosts a Telerik RadScheduler in an ASP.NET user control that shows and edits schedule items for
 * the session's current channel, with each item grouped under a single "Flow" resource type. On
 * the first request InitHappened binds an empty calendar and sets up tabs, filters and
 * context-menu permissions. Navigation, refresh, tab, filter and grouping events then call
 * LoadCalendar, which reloads items for the visible date range and rebinds. Insert, update and
 * delete handlers turn scheduler appointments into ScheduleItem objects and persist them through
 * ScheduleDAO, carrying forward dynamic tags kept in session. After each of these handlers
 * finishes, whether or not the save worked, ScheduleChanged is raised. The selected date and
 * visible hours survive postbacks through control state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Flow.Common;
using Flow.FlowCode;

namespace Flow.Controls
{
	public class Talmevia_StandardScheduleView_V2 : System.Web.UI.UserControl
	{
		#region *** Setup ***

		/// <summary>
		/// Assigned only in LoadCalendar, so FindInSchedule searches whatever that call loaded on
		/// this instance during the current request.
		/// </summary>
		private ScheduleItemCollection calendarItems;

		protected RadAjaxLoadingPanel RadAjaxLoadingPanel1;
		protected System.Web.UI.WebControls.Image Image1;
		protected RadAjaxManagerProxy RadAjaxProxy1;
		protected RadButton btn_refresh;
		protected RadComboBox listResourceOption;
		protected CheckBox chkGroupResources;
		protected CheckBox chkGroupDate;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div_legend;
		protected PlaceHolder pnl_buttons;
		protected RadTabStrip tab_scheduleView;
		protected UpdatePanel UpdatePanel1;
		protected RadScheduler schd_resources;
		protected RadSchedulerContextMenu SchedulerAppointmentContextMenu;
		protected RadSchedulerContextMenu SchedulerProgramContextMenu;
		protected RadToolTipManager RadToolTipManager1;
		protected RadScriptBlock RadScriptBlock1;
		protected RadWindowManager RadWindowManager1;
		protected RadWindow RadWindowTagsEditor;

		/// <summary>
		/// Built with no arguments and used only to fill the resource filter list in
		/// LoadListResourceOptions.
		/// </summary>
		ResourceItemCollection ric = new ResourceItemCollection();
		/// <summary>
		/// Read from preferences when the control is constructed; startTime and endTime are used
		/// only by the weekend time-slot highlighting.
		/// </summary>
		private TimeSpan endTime = TalmeviaPreferencesStatic.PreferenceTimeSpan("WatershedEndTime");
		private TimeSpan startTime = TalmeviaPreferencesStatic.PreferenceTimeSpan("WatershedStartTime");
		/// <summary>
		/// Handles database driven scheduler with option of resource types or no resource types.
		/// </summary>

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Without this registration ASP.NET never calls SaveControlState or LoadControlState
			// for this control.
			this.Page.RegisterRequiresControlState(this);

			if (!Page.IsPostBack)
			{
				// On a first request, a view remembered by tab_scheduleView_TabClick is restored
				// and its tab selected (cookiedLoad true).
				if (Request.Cookies["DefaultScheduleView"] != null)
					SetScheduleView(Request.Cookies["DefaultScheduleView"].Value.ToString(), true);
			}

			ScriptManager.GetCurrent(this.Page).Scripts.Add(new ScriptReference(this.ResolveUrl("~/Controls/Scheduler/AdvancedForm.js?v=8.3.2.4")));
		}

		protected void InitHappened(object sender, EventArgs e)
		{
			// Defaults apply only when the host page has not already set ResourceViewList, so
			// values assigned before this event are kept.
			if (!IsPostBack && ResourceViewList == null)
			{
				ResourceIconsDisable = false;
				ResourceViewList = "";
				ChannelOverride = -1;
			}

			if (!IsPostBack)
			{
				// Binds the resource types with no items; real data arrives later through
				// LoadCalendar.
				LoadEmptyCalendar();

				tab_scheduleView.FindTabByValue("week").Visible = ShowWeekViewTab;
				tab_scheduleView.FindTabByValue("month").Visible = ShowMonthViewTab;
				listResourceOption.Visible = UserResourceListEnabled;

				if (UserResourceListEnabled)
					LoadListResourceOptions();
				chkGroupResources.Visible = chkGroupDate.Visible = ShowGroupingOptions;

				// Security - Appointment and Program menu defaults

				SchedulerAppointmentContextMenu.Items.FindItemByValue("CommandEdit").Enabled = UserAuthenticationHelper.CheckGroupAccess("INFADM");
				SchedulerAppointmentContextMenu.Items.FindItemByValue("CommandDelete").Enabled = UserAuthenticationHelper.CheckGroupAccess("INFADM");
				SchedulerProgramContextMenu.Items.FindItemByValue("goToProgram").Enabled = UserAuthenticationHelper.CheckGroupAccess("INFADM");
				SchedulerProgramContextMenu.Items.FindItemByValue("CommandEdit").Enabled = UserAuthenticationHelper.CheckGroupAccess("INFADM");
				SchedulerProgramContextMenu.Items.FindItemByValue("CommandDelete").Enabled = UserAuthenticationHelper.CheckGroupAccess("INFADM");
			}

			// Runs on every request, not just the first, so the work-day hours are reapplied after
			// each postback.
			schd_resources.WorkDayEndTime = TalmeviaPreferencesStatic.PreferenceTimeSpan("WatershedStartTime");
			schd_resources.WorkDayStartTime = TalmeviaPreferencesStatic.PreferenceTimeSpan("WatershedEndTime");
		}

		/// <summary>
		/// Stores the scheduler's date and visible-hours settings in a dictionary, wrapped in a
		/// Pair together with the base state when the base returns any; LoadControlState unpacks
		/// both shapes, so the dictionary keys must match between the two methods.
		/// </summary>
		protected override object SaveControlState()
		{
			object parentState = base.SaveControlState();
			var formData = new Dictionary<string, object>();

			formData.Add("SelectedDate", schd_resources.SelectedDate);
			formData.Add("ShowFullTime", schd_resources.ShowFullTime);
			formData.Add("DayStartTime", schd_resources.DayStartTime);
			formData.Add("DayEndTime", schd_resources.DayEndTime);

			if (parentState != null)
				return new Pair(parentState, formData);
			return formData;
		}

		protected override void LoadControlState(object state)
		{
			if (state != null)
			{
				Dictionary<string, object> formData;
				Pair pair = state as Pair;
				if (pair != null)
				{
					base.LoadControlState(pair.First);
					formData = (Dictionary<string, object>)pair.Second;
				}
				else
				{
					formData = (Dictionary<string, object>)state;
				}

				schd_resources.SelectedDate = Convert.ToDateTime(formData["SelectedDate"]);
				schd_resources.ShowFullTime = Convert.ToBoolean(formData["ShowFullTime"]);
				// The TimeSpan values are read back through their string form and TimeSpan.Parse.
				schd_resources.DayStartTime = TimeSpan.Parse(Convert.ToString(formData["DayStartTime"]));
				schd_resources.DayEndTime = TimeSpan.Parse(Convert.ToString(formData["DayEndTime"]));
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// This is now done in InitHappened().
		}

		/// <summary>
		/// Sets the field mapping and the single "Flow" resource type exactly as LoadCalendar does,
		/// but binds an empty item collection, so resource headers show before any data is fetched.
		/// </summary>
		public void LoadEmptyCalendar()
		{
			try
			{
				var resources = new ResourceItemCollection(ResourceViewList);
				var filteredItems = new ScheduleItemCollection();

				schd_resources.ShowViewTabs = false;
				schd_resources.DataKeyField = "ID";
				schd_resources.DataStartField = "StartTime";
				schd_resources.DataEndField = "EndTime";
				schd_resources.DataSubjectField = "Title";
				schd_resources.DataRecurrenceField = "RecurrenceRule";
				schd_resources.DataRecurrenceParentKeyField = "RecurrenceParentID";

				var resourceType = new ResourceType("Flow");
				resourceType.DataSource = resources.GetCollection;
				resourceType.KeyField = "Id";
				resourceType.TextField = "Name";
				resourceType.ForeignKeyField = "ResourceTypeID";

				schd_resources.ResourceTypes.Clear();
				schd_resources.ResourceTypes.Add(resourceType);
				schd_resources.DataSource = filteredItems.ScheduleItems;
				
				schd_resources.Rebind();

				// ReadOnly is only ever set to false here, never back to true.
				if (UserAuthenticationHelper.CheckGroupAccess("INFADM"))
					schd_resources.ReadOnly = false;
			}
			catch (Exception ex)
			{
				ErrorHelper.ReportError(ex, "The schedule could not load. Please report this error to support@scheduler-support.example");
			}
		}

		/// <summary>
		/// The order matters: the resource filter is read into ResourceViewList first, then items
		/// are fetched for the scheduler's current visible range and the session channel, then the
		/// scheduler is rebound. Errors are reported and not rethrown.
		/// </summary>
		public void LoadCalendar()
		{
			if (!ResourceIconsDisable)
				LoadUpOptionIcons();

			try
			{
				if (UserResourceListEnabled)
				{
					ResourceViewList = GetSelectedResources();
				}

				var resources = new ResourceItemCollection(ResourceViewList);
				// The last argument is taken from ReadOnly before the group check at the end of
				// this method runs.
				calendarItems = new ScheduleItemCollection(schd_resources.VisibleRangeStart,
				                                           schd_resources.VisibleRangeEnd,
				                                           resources,
				                                           GetChannel(),
				                                           !schd_resources.ReadOnly);

				schd_resources.DataKeyField = "ID";
				schd_resources.DataStartField = "StartTime";
				schd_resources.DataEndField = "EndTime";
				schd_resources.DataSubjectField = "Title";
				schd_resources.DataRecurrenceField = "RecurrenceRule";
				schd_resources.DataRecurrenceParentKeyField = "RecurrenceParentID";

				var resourceType = new ResourceType("Flow");
				resourceType.DataSource = resources.GetCollection;
				resourceType.KeyField = "Id";
				resourceType.TextField = "Name";
				resourceType.ForeignKeyField = "ResourceTypeID";

				schd_resources.ResourceTypes.Clear();
				schd_resources.ResourceTypes.Add(resourceType);
				schd_resources.DataSource = calendarItems.ScheduleItems;

				schd_resources.Rebind();

				if (UserAuthenticationHelper.CheckGroupAccess("INFADM"))
					schd_resources.ReadOnly = false;
			}
			catch (Exception ex)
			{
				ErrorHelper.ReportError(ex, "The schedule could not load. Please report this error to support@scheduler-support.example");
			}
		}

		/// <summary>
		/// A read-only method to see if passed in values is already scheduled. Can be used by other code to see if it is allowed.
		/// </summary>
		public ScheduleItem FindInSchedule(DateTime start, DateTime end, TalmeviaType resourceType)
		{
			// Read-only search over the items from the last LoadCalendar. An occurrence matches
			// when it starts at or before start and ends after it. For example, with start 10:00
			// an occurrence at 09:30 lasting one hour (ends 10:30) matches, but one at 10:15 does
			// not. When several match, an item replaces the current pick only if its occurrence
			// end is earlier than the pick's EndTime. The end argument is not used in the
			// matching.
			ScheduleItem found = null;

			// Search the collection for things in this time area and of these resource types
			TimeSpan duration;
			foreach (ScheduleItem item in calendarItems.ScheduleItems)
			{
				if (item.ResourceType == resourceType)
				{
					duration = item.EndTime - item.StartTime;
					foreach (DateTime occurence in item.FilteredOccurences)
					{
						// A match would be to see item started before we started (if this is a range start), or we are in a different range
						if (((occurence.Add(duration) > start) && (occurence <= start)))
						{
							// Pick the closest one if there are more than one
							if ((found == null) || (occurence.Add(duration) < found.EndTime))
							{
								found = item;
							}
						}
					}
				}
			}

			return found;
		}

		/// <summary>
		/// Reads "currentChannel" from session; a missing value or one that Convert.ToInt32 cannot
		/// handle (for example "abc") gives channel 0.
		/// </summary>
		protected int GetChannel()
		{
			int channel = 0;
			if (HttpContext.Current.Session["currentChannel"] != null)
			{
				try
				{
					channel = Convert.ToInt32(HttpContext.Current.Session["currentChannel"]);
				}
				catch
				{
					channel = 0;
				}
			}

			return channel;
		}

		#endregion

		#region *** Content ***

		/// <summary>
		/// Rebuilds the legend with one 48x20 image per name in display order, leaving out disabled
		/// features. Spaces in a name become underscores in the file name, so "A B" loads
		/// ~/images/icons/A_B.png.
		/// </summary>
		private void LoadUpOptionIcons()
		{
			Serial serial = new Serial();
			pnl_buttons.Controls.Clear();
			div_legend.Visible = true;

			foreach (string item in ResourceItemSource.DisplayOrderNames)
			{
				// Don't show icons that we don't even allow users to schedule!
				if (serial.DisabledFeatureNames.Contains(item))
					continue;

				string key = item.Replace(' ', '_');

				System.Web.UI.WebControls.Image image = new System.Web.UI.WebControls.Image();
				image.Width = Unit.Pixel(48);
				image.Height = Unit.Pixel(20);

				image.ImageUrl = string.Format("~/images/icons/{0}.png", key);

				pnl_buttons.Controls.Add(image);			
			}
		}

		// Gets a concatinated string of all resources selected in listResourceOption. only needs to be called if UserResourceListEnabled maps to true
		private string GetSelectedResources()
		{
			// Each checked value is followed by a comma, so values 1 and 4 give "1,4," and no
			// checked items give "".
			IList<RadComboBoxItem> items = listResourceOption.CheckedItems;
			string selectedResources = "";
			if (items.Count != 0)
			{

				foreach (RadComboBoxItem item in items)
				{
					selectedResources = selectedResources + item.Value + ",";
				}
			}
			return selectedResources;
		}

		// when the listResourceOption changes we need to reload the calendar
		protected void listResourceOption_Changed(object sender, EventArgs e)
		{
			LoadCalendar();
		}

		protected void ResourceCheckChanged(object sender, EventArgs e)
		{
			LoadCalendar();
		}

		// populate listResourceOption. Only necessary if UserResourceListEnabled maps to true
		protected void LoadListResourceOptions()
		{
			// Clears items, checks and selection first so repeated calls do not stack duplicates.
			// Each entry shows the resource name, uses ResourceTypeName as its value, is coloured
			// from the hex ResourceBackColor, and starts checked.
			listResourceOption.Items.Clear();
			listResourceOption.ClearCheckedItems();
			listResourceOption.ClearSelection();

			foreach (ResourceItem item in ric.GetCollection)
			{
				var newFilterItem = new RadComboBoxItem(item.Name, item.ResourceTypeName);
				newFilterItem.BackColor = ColorTranslator.FromHtml("#" + item.ResourceBackColor);
				newFilterItem.Checked = true;
				listResourceOption.Items.Add(newFilterItem);
			}

			listResourceOption.DataBind();
		}

		#endregion

		#region *** Behavior ***

		protected void NavigationComplete(object sender, SchedulerNavigationCompleteEventArgs e)
		{
			// ALWAYS get the latest information from Talmevia!
				LoadCalendar();
		}

		protected void BtnRefreshClick(object sender, EventArgs e)
		{
			LoadCalendar();
		}

		protected void Scheduler_AppointmentDeleteV2(object sender, AppointmentDeleteEventArgs e)
		{
			// The appointment is converted to a ScheduleItem and stamped with the session channel
			// before the DAO deletes it.
			ScheduleItem scheduleItemToDelete = new ScheduleItem(e.Appointment);
			scheduleItemToDelete.Channel = GetChannel();

			ScheduleDAO scheduleItemDAO = new ScheduleDAO();
			scheduleItemDAO.Delete(scheduleItemToDelete);

			OnScheduleChanged(new EventArgs());
		}

		protected void Scheduler_AppointmentUpdate(object sender, AppointmentUpdateEventArgs e)
		{
			try
			{
				// Handle recurrence exceptions if they exist
				RecurrenceRule rule;
				// When the appointment recurs, the rule's range is moved to the new start and
				// duration. Exception dates are shifted by the same offset so they stay on the
				// same occurrences: moving a 09:00 series to 10:30 gives an offset of 1:30, so an
				// exception at Monday 09:00 becomes Monday 10:30.
				if (RecurrenceRule.TryParse(e.ModifiedAppointment.RecurrenceRule, out rule))
				{
					rule.Range.Start = e.ModifiedAppointment.Start;
					rule.Range.EventDuration = e.ModifiedAppointment.End - e.ModifiedAppointment.Start;

					// Handle the exceptions in the rule, they are now no longer valid with the new myriad start time, so we must modify them.
					TimeSpan offSet = e.ModifiedAppointment.Start - e.Appointment.Start;
					for (int i = 0; i < rule.Exceptions.Count; i++)
					{
						rule.Exceptions[i] = rule.Exceptions[i].Add(offSet);
					}

					e.ModifiedAppointment.RecurrenceRule = rule.ToString();
				}

				// Tells the client-side tag editor to re-register after this AJAX response.
				Telerik.Web.UI.RadAjaxManager.GetCurrent(this.Page).ResponseScripts.Add("tagEditor.ReRegister();");

				ScheduleItem original = new ScheduleItem(e.Appointment);
				ScheduleItem modified = new ScheduleItem(e.ModifiedAppointment);
				string dynTagSessionKey = string.Format("AdvancedEditorDynamicTags{0}", modified.ID);

				// Moving an item to a different resource type is rejected. The exception is caught
				// below and shown as an alert, and nothing is saved.
				if (modified.ResourceType != original.ResourceType)
					throw new Exception("Ooops! You dragged a " + original.ResourceType.GetDescription() + " resource type to a " +
					                    modified.ResourceType.GetDescription() +
					                    " resource type. You can not change resource types once added.");

				// If we've resized the item... we need to change the expiry time as well!
				if ((original.EndTime - original.StartTime) != (modified.EndTime - modified.StartTime))
				{
					if (modified.Expiry == original.Expiry)
						modified.Expiry = modified.EndTime;
				}

				// If there are Dynamic Tags, we need to make sure we carry them forward with the update too
				original.LoadOthersScheduleExtras(original.ID);
                modified.LoadOthersScheduleExtras(modified.ID);
				// Tags edited in the advanced form during this session take priority over those
				// loaded from the original item.
				if (original.DynamicTagCount > 0)
				{
					if (Session[dynTagSessionKey] != null)
					{
						var dyn = Session[dynTagSessionKey] as System.Collections.Generic.List<FlowCode.Tag.ScheduleTag>;
                        modified.DynamicTags = dyn;
					}
					else
					{
                        modified.DynamicTags = original.DynamicTags;
					}
				}

				modified.SanityCheck();

                ScheduleDAO scheduleItemDAO = new ScheduleDAO();                    
                scheduleItemDAO.Update(modified, original);

				// Forget about the dynamic Tags
				Session[dynTagSessionKey] = null;

				// If we made it here we updated successfully! Yeah!
			}
			catch (ScheduledResourceCollisionException ex)
			{
				ShowErrorMessage(ex.Message);
			}
			catch (Exception ex)
			{
				ShowErrorMessage(ex.Message);
			}

			// Raised after the try/catch, so listeners are notified even when the update failed.
			OnScheduleChanged(new EventArgs());
		}

		protected void Scheduler_AppointmentInsert(object sender, SchedulerCancelEventArgs e)
		{
			try
			{
				ScheduleItem newScheduleItem = null;

                // Up to three attempts to build the item. A message containing "tag" clears
                // TagTime, and one containing "expiry" clears Expiry, before rebuilding. That
                // rebuild runs inside the catch block, so if it throws, the exception leaves the
                // loop and goes to the outer handlers. Any other message simply retries, and the
                // third failure is rethrown.
                int cycles = 0; // we will give it 3 cycles to work out
				while ((newScheduleItem == null) && (cycles<3))
				{
					try
					{
						newScheduleItem = new ScheduleItem(e.Appointment);
					}
					catch (Exception ex)			
					{		
						cycles++;

						if (ex.Message.Contains("tag"))
						{
							e.Appointment.Attributes["TagTime"] = null;
                            ShowErrorMessage(ex.Message + " The Tag Time was REMOVED.");
							newScheduleItem = new ScheduleItem(e.Appointment);
						}
						else if (ex.Message.Contains("expiry"))
						{
							e.Appointment.Attributes["Expiry"] = null;
							ShowErrorMessage(ex.Message + " The Expiry was REMOVED.");
							newScheduleItem = new ScheduleItem(e.Appointment);
						}

                        if (cycles == 3)
                        {
                            throw;
                        }
					}
				}

				string dynTagSessionKey = string.Format("AdvancedEditorDynamicTags{0}", newScheduleItem.ID);

				// Set the channel
				newScheduleItem.Channel = GetChannel();

				// Occurrences created from a recurring parent load the parent's extras first.
				if (e.Appointment.RecurrenceParentID != null)
					newScheduleItem.LoadOthersScheduleExtras((int)e.Appointment.RecurrenceParentID);

				// Lets setup a default Play Confirmation Time at the end time if the event is longer then a half hour!
				TimeSpan duration = newScheduleItem.EndTime - newScheduleItem.StartTime;
				// Strictly over 30 minutes: 10:00-10:45 (45 minutes) gets a default expiry at its
				// end time, while 10:00-10:30 does not. An expiry that is already set is kept.
				if (duration.TotalMinutes > 30)
				{
					if (!newScheduleItem.Expiry.HasValue)
						newScheduleItem.Expiry = newScheduleItem.EndTime;
				}

				// If there are dynamic tags we need to add them to this as well
				if ((newScheduleItem.DynamicTagCount > 0) && (Session[dynTagSessionKey] != null))
				{
					var dyn = Session[dynTagSessionKey] as System.Collections.Generic.List<FlowCode.Tag.ScheduleTag>;
					
					// I need to apply the value that a user has entered into the dynamic tag (not the description since that gets generated each time)
					foreach(FlowCode.Tag.ScheduleTag dynTag in dyn)
					{
						// Lets apply our teeny tiny value exception here for a scopey moment
						FlowCode.Tag.ScheduleTag dynTag1 = dynTag;
						FlowCode.Tag.ScheduleTag scheduleTag = newScheduleItem.DynamicTags.Find(x => x.Tag.Key == dynTag1.Tag.Key);
						if (scheduleTag != null)
							scheduleTag.Value = dynTag1.Value;
					}
				}

				newScheduleItem.SanityCheck();

				ScheduleDAO scheduleItemDAO = new ScheduleDAO();
				// Passed by ref, so after the insert newScheduleItem refers to whatever the DAO
				// leaves there.
				scheduleItemDAO.Insert(ref newScheduleItem);

				// Forget about the dynamic Tags because they are being inserted as Lead
				Session[dynTagSessionKey] = null;
			}
			catch (ScheduledResourceCollisionException ex)
			{
				ShowErrorMessage(ex.Message);
			}
			catch (Exception ex)
			{
				ShowErrorMessage(ex.Message);
			}

			OnScheduleChanged(new EventArgs());
		}

		private void ShowErrorMessage(string message)
		{
			// The text is cleaned before it goes inside the double-quoted radalert call sent back
			// with the AJAX response.
			message = message.CleanErrorTextForUserAlert();

			Telerik.Web.UI.RadAjaxManager.GetCurrent(this.Page).ResponseScripts.Add(String.Format("window.radalert(\"{0}\")", message));
		}

		protected void Scheduler_AppointmentDataBound(object sender, SchedulerEventArgs e)
		{
			// We only set a single resource per item so this is valid
			ResourceCollection resourceCollection = e.Appointment.Resources;

			// The first resource's key is treated as an integer index into ResourceItemSource.Css
			// and as a TalmeviaType value.
			if (resourceCollection.Count > 0)
			{
				int resourceID = Convert.ToInt32(resourceCollection[0].Key);

				// Set up the default colors usning the scheme in the ResourceItemSource object. 
				e.Appointment.CssClass = ResourceItemSource.Css[resourceID];
			}

			if (e.Appointment.Resources.Count > 0)
			{
				TalmeviaType resourceType = (TalmeviaType)Convert.ToInt32(e.Appointment.Resources[0].Key);
				// The context menu IDs must match the menu control IDs. Programs get the menu with
				// "goToProgram", the listed overlay types get the appointment menu, and all other
				// types get "Default".
				switch (resourceType)
				{
					case TalmeviaType.Programs:
						e.Appointment.ContextMenuID = "SchedulerProgramContextMenu";
						break;
					case TalmeviaType.Bugs:
					case TalmeviaType.Lower3rds:
					case TalmeviaType.Nexts:
					case TalmeviaType.Bumpers:
					case TalmeviaType.Lower3rdTails:
						e.Appointment.ContextMenuID = "SchedulerAppointmentContextMenu";
						break;
					default:
						e.Appointment.ContextMenuID = "Default";
						break;
				}
			}
		}

		protected void Scheduler_AppointmentCreated(object sender, AppointmentCreatedEventArgs e)
		{
			// Each DOM element of a visible appointment is registered as a tooltip target keyed by
			// the appointment ID. The check stops a resize, which raises this event again, from
			// adding the element twice.
			if ((e.Appointment.Visible) && (!IsAppointmentRegisteredForTooltip(e.Appointment)))
			{
				string targetControlId = e.Appointment.ID.ToString();

				foreach (string domElementId in e.Appointment.DomElements)
				{
					RadToolTipManager1.TargetControls.Add(domElementId, targetControlId, true);
				}
			}
		}

		/// <summary>
		/// The tooltip control is created for each request and given the appointment that was
		/// looked up, which is null when no match is found.
		/// </summary>
		protected void RadToolTipManager1_AjaxUpdate(object sender, ToolTipUpdateEventArgs e)
		{
			int id;
			Appointment targetAppointment;

			// IDs containing an underscore or that are not numeric are looked up by their text value
			if (e.Value.Contains('_') || !Int32.TryParse(e.Value, out id))
			{
				targetAppointment = schd_resources.Appointments.FindByID(e.Value);
			}
			else
			{
				targetAppointment = schd_resources.Appointments.FindByID(id);
			}

			// This user control will be inserted in the automatically created UpdatePanel
			var ucAppointmentTooltip = (AppointmentToolTip)LoadControl("AppointmentToolTip.ascx");
			ucAppointmentTooltip.ID = "UcAppointmentTooltip1";
			ucAppointmentTooltip.TargetAppointment = targetAppointment;
			e.UpdatePanel.ContentTemplateContainer.Controls.Add(ucAppointmentTooltip);
		}

		/// <summary>
		/// Check whether appointment is already registered in the TargetControls collection - that would be in the
		/// case of an appointment resize, when an AppointmentCreated event is fired again.
		/// </summary>
		private bool IsAppointmentRegisteredForTooltip(Appointment apt)
		{
			foreach (ToolTipTargetControl targetElement in RadToolTipManager1.TargetControls)
			{
				if (apt.DomElements.Contains(targetElement.TargetControlID))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reset target controls that have been dynamically added in the previous load
		/// </summary>
		protected void Scheduler_DataBound(object sender, EventArgs e)
		{
			// Clears targets from the previous load; AppointmentCreated then adds them again for
			// the current binding.
			RadToolTipManager1.TargetControls.Clear();
		}

		#endregion

		#region *** Properties ***

		public int ChannelOverride { get; set; }
		public bool ResourceIconsDisable { get; set; }
		public string ResourceViewList { get; set; }

		public TimeSpan StartTime 
        {
			get { return schd_resources.DayStartTime; }
			set { schd_resources.DayStartTime = value; }
		}

		public DateTime SelectedDate 
        {
			get { return schd_resources.SelectedDate; }
			set { schd_resources.SelectedDate = value; }
		}

		public TimeSpan EndTime 
        {
			get { return schd_resources.DayEndTime; }
			set { schd_resources.DayEndTime = value; }
		}

		public int Width
		{
			set { schd_resources.Width = Unit.Pixel(value); }
		}

		public int Height
		{
			set { schd_resources.Height = Unit.Pixel(value); }
		}

		public string GroupExpression
		{
			get { return schd_resources.GroupBy; }
			set { schd_resources.GroupBy = value; }
		}

		public bool RefreshButtonVisibility
		{
			set { btn_refresh.Visible = value; }
		}

		public void SetViewingDate(DateTime viewDateIn)
		{
			schd_resources.SelectedDate = viewDateIn;
		}

		public void SetViewingTime(TimeSpan startTimeIn, TimeSpan endTimeIn)
		{
			schd_resources.DayStartTime = startTimeIn;
			schd_resources.DayEndTime = endTimeIn;
			schd_resources.ShowFullTime = false;
		}

		public bool AllowScroll
		{
			set
			{
				// true lets the scheduler scroll (Auto); false makes it grow to fit its content
				// (Expand).
				schd_resources.OverflowBehavior = value ? OverflowBehavior.Auto :
				                                          OverflowBehavior.Expand;
			}
		}

		public bool ResourceHeaderDisable
		{
			set
			{
				// Hiding resource headers also switches off the option icon legend that
				// LoadCalendar builds.
				schd_resources.ShowResourceHeaders = !value;
				ResourceIconsDisable = value;
			}
		}

		public SchedulerViewType InitialView
		{
			get { return schd_resources.SelectedView; }
			set
			{
				schd_resources.SelectedView = value;
				// Index 1 is the "list" tab, the same position SetScheduleView uses for
				// AgendaView.
				if (value == SchedulerViewType.AgendaView)
					tab_scheduleView.SelectedIndex = 1;
			}
		}

		public bool SimpleView
		{
			// Hide the header of RadScheduler when simple view
			set { schd_resources.ShowHeader = !value; }
		}

		public bool ViewChangeTabs
		{
			set { schd_resources.ShowViewTabs = value; }
		}

		public bool ShowWeekViewTab { get; set; }
		public bool ShowMonthViewTab { get; set; }
		public bool UserResourceListEnabled { get; set; }
		public bool ShowGroupingOptions { get; set; }

		#endregion

		public delegate void ScheduleChangedEventHandler(Object sender, EventArgs e);
		public event ScheduleChangedEventHandler ScheduleChanged;

		/// <summary>
		/// Raised after every insert, update and delete attempt.
		/// </summary>
		protected virtual void OnScheduleChanged(EventArgs e)
		{
			if (ScheduleChanged != null)
				ScheduleChanged(this, e);
		}

		#region *** Data Selections ***

		protected void SqlAppointmentsSelecting(object sender, SqlDataSourceSelectingEventArgs e)
		{
			GetChannel();
		}

		protected void SqlResourceSelecting(object sender, SqlDataSourceSelectingEventArgs e)
		{
			GetChannel();
		}

		#endregion

		#region *** View Management ***

		protected void tab_scheduleView_TabClick(object sender, RadTabStripEventArgs e)
		{
			// The chosen view is saved in a cookie so OnInit can restore it on the next first
			// request. The tab strip has already selected the tab, so cookiedLoad is false.
			SetScheduleView(e.Tab.Value, false);
			var cookie = new HttpCookie("DefaultScheduleView", e.Tab.Value);
			Response.Cookies.Add(cookie);
			LoadCalendar();
		}

		/// <summary>
		/// Maps a tab value to a view and tab index: "list" gives AgendaView and 1, "week" gives
		/// WeekView and 2, "month" gives MonthView and 3. Any other value, or week/month while that
		/// tab is hidden, falls back to DayView and 0. The tab index is set only for cookie-driven
		/// loads.
		/// </summary>
		private void SetScheduleView(string viewIn, bool cookiedLoad = false)
		{
			var vi = 0;
			var viewSet = SchedulerViewType.DayView;
			switch (viewIn)
			{
				case "list":
					viewSet = SchedulerViewType.AgendaView;
					vi = 1;
					break;
				case "week":
					if (ShowWeekViewTab)
					{
						viewSet = SchedulerViewType.WeekView;
						vi = 2;
					}
					break;
				case "month":
					if (ShowMonthViewTab)
					{
						viewSet = SchedulerViewType.MonthView;
						vi = 3;
					}
					break;
			}
			if (cookiedLoad)
				tab_scheduleView.SelectedIndex = vi;
			schd_resources.SelectedView = viewSet;
		}

		protected void chkGroupResource_Changed(object sender, EventArgs e)
		{
			// Grouping by date is allowed only while grouping by resource is on; when it is
			// disabled, it is forced back to checked.
			chkGroupDate.Enabled = chkGroupResources.Checked;
			if (!chkGroupDate.Enabled)
				chkGroupDate.Checked = true;
			GroupExpression = BuildGroupExpression();
			LoadCalendar();
		}

		protected void chkGroupDate_Changed(object sender, EventArgs e)
		{
			GroupExpression = BuildGroupExpression();
			LoadCalendar();
		}

		/// <summary>
		/// Resource grouping off gives "", resource only gives "Flow", and both give "Date, Flow".
		/// "Flow" is the resource type name registered in LoadCalendar.
		/// </summary>
		private string BuildGroupExpression()
		{
			if (!chkGroupResources.Checked) return string.Empty;
			if (!chkGroupDate.Checked) return "Flow";
			return "Date, Flow";
		}

		#endregion

		#region *** Legacy Code ***


		/// <summary>
		/// Highlights weekend time slots that fall outside the working hours in the day and week views.
		/// </summary>

		protected void RadScheduler1_TimeSlotCreated(object sender, TimeSlotCreatedEventArgs e)
		{
			// In day and week views, Saturday and Sunday slots get the extra CSS class when their
			// time of day is before startTime and at or after endTime.
			RadScheduler radScheduler = (RadScheduler)sender;

			if ((radScheduler.SelectedView == SchedulerViewType.WeekView) || (radScheduler.SelectedView == SchedulerViewType.DayView))
			{
				if ((e.TimeSlot.Start.DayOfWeek == DayOfWeek.Saturday) || (e.TimeSlot.Start.DayOfWeek == DayOfWeek.Sunday))
					if ((e.TimeSlot.Start.TimeOfDay < startTime) && (e.TimeSlot.Start.TimeOfDay >= endTime))
						e.TimeSlot.CssClass += " rsWorkHourWeekend ";
			}
		}

		#endregion

    }
}
