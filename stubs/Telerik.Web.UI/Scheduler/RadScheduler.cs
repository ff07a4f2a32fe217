// Stand-in for the commercial Telerik.Web.UI RadScheduler, written from the project's callers only.
// A plain server control: binds objects through the Data*Field names (or its provider), expands recurring masters
// over the visible range, renders a table of days and time slots with the appointments as HTML, raises its events
// from plain postback links and shows the AdvancedEditTemplate in a SchedulerFormContainer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true), PersistChildren(false)]
    public class RadScheduler : WebControl, INamingContainer, IPostBackEventHandler
    {
        private readonly ResourceTypeCollection _resourceTypes = new ResourceTypeCollection();
        private readonly List<RadSchedulerContextMenu> _menus = new List<RadSchedulerContextMenu>();
        private AppointmentCollection _appointments = new AppointmentCollection();
        private object[] _formState; // packed appointment, original occurrence id
        private SchedulerFormContainer _form;

        public RadScheduler() : base(HtmlTextWriterTag.Div)
        {
            ShowHeader = ShowViewTabs = ShowResourceHeaders = RecurrenceSupport = EnableDescriptionField = true;
            CustomAttributeNames = new string[0];
            WorkDayStartTime = TimeSpan.FromHours(8);
            WorkDayEndTime = TimeSpan.FromHours(17);
            AdvancedForm = new SchedulerAdvancedFormSettings();
            WebServiceSettings = new SchedulerWebServiceSettings();
            Localization = new SchedulerLocalization();
            TimeZonesProvider = new SchedulerTimeZonesProvider();
            Culture = CultureInfo.CurrentCulture;
        }

        public object DataSource { get; set; }
        public string DataKeyField { get; set; }
        public string DataStartField { get; set; }
        public string DataEndField { get; set; }
        public string DataSubjectField { get; set; }
        public string DataDescriptionField { get; set; }
        public string DataRecurrenceField { get; set; }
        public string DataRecurrenceParentKeyField { get; set; }
        /// <summary>Data item properties copied (as text) into Appointment.Attributes.</summary>
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] CustomAttributeNames { get; set; }
        /// <summary>Read when DataSource is null; ProviderName is the provider's type name.</summary>
        public DbSchedulerProviderBase Provider { get; set; }
        public string ProviderName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ResourceTypeCollection ResourceTypes { get { return _resourceTypes; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadSchedulerContextMenu> AppointmentContextMenus { get { return _menus; } }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(SchedulerFormContainer), BindingDirection.TwoWay)]
        public ITemplate AdvancedEditTemplate { get; set; }
        /// <summary>
        /// This stub never instantiates this template: CreateForm always fills the form from
        /// AdvancedEditTemplate. The Telerik control shows AdvancedInsertTemplate when an
        /// appointment is being inserted.
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(SchedulerFormContainer), BindingDirection.TwoWay)]
        public ITemplate AdvancedInsertTemplate { get; set; }

        public AppointmentCollection Appointments { get { return _appointments; } }

        private T State<T>(string key, T fallback) { object o = ViewState[key]; return o == null ? fallback : (T)o; }
        public DateTime SelectedDate { get { return State("SelectedDate", DateTime.Today); } set { ViewState["SelectedDate"] = value; } }
        public SchedulerViewType SelectedView { get { return State("SelectedView", SchedulerViewType.DayView); } set { ViewState["SelectedView"] = value; } }
        public TimeSpan DayStartTime { get { return State("DayStartTime", TimeSpan.FromHours(8)); } set { ViewState["DayStartTime"] = value; } }
        public TimeSpan DayEndTime { get { return State("DayEndTime", TimeSpan.FromHours(18)); } set { ViewState["DayEndTime"] = value; } }
        public bool ShowFullTime { get { return State("ShowFullTime", false); } set { ViewState["ShowFullTime"] = value; } }
        public bool ReadOnly { get { return State("ReadOnly", false); } set { ViewState["ReadOnly"] = value; } }
        public string GroupBy { get { return State("GroupBy", string.Empty); } set { ViewState["GroupBy"] = value; } }

        public TimeSpan WorkDayStartTime { get; set; }
        public TimeSpan WorkDayEndTime { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowViewTabs { get; set; }
        public bool ShowResourceHeaders { get; set; }
        public OverflowBehavior OverflowBehavior { get; set; }
        public bool RecurrenceSupport { get; set; }
        public string ValidationGroup { get; set; }
        public bool EnableDescriptionField { get; set; }
        public SchedulerAdvancedFormSettings AdvancedForm { get; private set; }
        public SchedulerWebServiceSettings WebServiceSettings { get; private set; }
        public SchedulerLocalization Localization { get; private set; }
        public SchedulerTimeZonesProvider TimeZonesProvider { get; private set; }
        public CultureInfo Culture { get; set; }

        /// <summary>
        /// Both conversions return the value unchanged in this stub, so TimeZoneID and the
        /// scheduler's time zone are ignored; the Telerik RadScheduler shifts the value between the
        /// scheduler's display time zone and UTC.
        /// </summary>
        public DateTime DisplayToUtc(DateTime value) { return value; }
        public DateTime UtcToDisplay(DateTime value) { return value; }

        public DateTime VisibleRangeStart
        {
            get
            {
                DateTime d = SelectedDate.Date;
                if (SelectedView == SchedulerViewType.WeekView) return d.AddDays(-(((int)d.DayOfWeek - (int)Culture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
                // The month view here covers exactly the days of the selected calendar month. The
                // Telerik month view pads its range out to whole weeks, so it also shows days of
                // the neighbouring months.
                return SelectedView == SchedulerViewType.MonthView ? d.AddDays(1 - d.Day) : d;
            }
        }

        public DateTime VisibleRangeEnd
        {
            get
            {
                switch (SelectedView)
                {
                    case SchedulerViewType.MonthView: return VisibleRangeStart.AddMonths(1);
                    case SchedulerViewType.WeekView:
                    case SchedulerViewType.AgendaView: return VisibleRangeStart.AddDays(7);
                    default: return VisibleRangeStart.AddDays(1);
                }
            }
        }

        public event SchedulerEventHandler AppointmentDataBound;
        public event AppointmentCreatedEventHandler AppointmentCreated;
        public event SchedulerCancelEventHandler AppointmentInsert;
        public event AppointmentUpdateEventHandler AppointmentUpdate;
        public event AppointmentDeleteEventHandler AppointmentDelete;
        public event SchedulerNavigationCompleteEventHandler NavigationComplete;
        public event TimeSlotCreatedEventHandler TimeSlotCreated;
        public event EventHandler DataBound;

        /// <summary>Clears the exception dates of the appointment's rule.</summary>
        public void RemoveRecurrenceExceptions(Appointment appointment)
        {
            RecurrenceRule rule = RecurrenceRule.TryParse(appointment.RecurrenceRule);
            if (rule == null) return;
            rule.Exceptions.Clear();
            appointment.RecurrenceRule = rule.ToString();
        }

        public void Rebind() { DataBind(); }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            DbSchedulerProviderBase provider = Provider;
            if (provider == null && !string.IsNullOrEmpty(ProviderName))
                provider = Provider = (DbSchedulerProviderBase)Activator.CreateInstance(BuildManager.GetType(ProviderName, true));
            if (provider != null && _resourceTypes.Count == 0) _resourceTypes.AddRange(provider.GetResourceTypes(this));

            var resources = new Dictionary<ResourceType, List<Resource>>();
            foreach (ResourceType t in _resourceTypes)
            {
                if (t.DataSource != null)
                    resources[t] = ((IEnumerable)t.DataSource).Cast<object>()
                        .Select(x => new Resource(t.Name, DataBinder.GetPropertyValue(x, t.KeyField), Convert.ToString(DataBinder.GetPropertyValue(x, t.TextField)))).ToList();
                else if (provider != null)
                    resources[t] = provider.GetResourcesByType(this, t.Name).ToList();
            }

            IEnumerable<Appointment> source = DataSource != null
                ? ((IEnumerable)DataSource).Cast<object>().Select(x => FromDataItem(x, resources))
                : provider != null ? provider.GetAppointments(this) : Enumerable.Empty<Appointment>();
            var list = new AppointmentCollection();
            foreach (Appointment a in source)
            {
                a.Owner = this;
                if (a.RecurrenceState == RecurrenceState.NotRecurring)
                    a.RecurrenceState = a.RecurrenceParentID != null ? RecurrenceState.Exception
                        : !string.IsNullOrEmpty(a.RecurrenceRule) ? RecurrenceState.Master : RecurrenceState.NotRecurring;
                if (AppointmentDataBound != null) AppointmentDataBound(this, new SchedulerEventArgs(a));
                list.Add(a);
            }
            foreach (Appointment master in list.Where(a => a.RecurrenceState == RecurrenceState.Master).ToList())
                list.AddRange(Expand(master));
            _appointments = list;
            if (DataBound != null) DataBound(this, EventArgs.Empty);
        }

        private static object Field(object item, string field)
        {
            if (string.IsNullOrEmpty(field)) return null;
            object v = DataBinder.GetPropertyValue(item, field);
            return v is DBNull ? null : v;
        }

        private Appointment FromDataItem(object item, Dictionary<ResourceType, List<Resource>> resources)
        {
            var a = new Appointment
            {
                ID = Field(item, DataKeyField),
                Subject = Convert.ToString(Field(item, DataSubjectField)),
                Description = Convert.ToString(Field(item, DataDescriptionField)),
                Start = Convert.ToDateTime(Field(item, DataStartField)),
                End = Convert.ToDateTime(Field(item, DataEndField)),
                RecurrenceRule = Convert.ToString(Field(item, DataRecurrenceField)),
                RecurrenceParentID = Field(item, DataRecurrenceParentKeyField)
            };
            if (Convert.ToString(a.RecurrenceParentID) == string.Empty) a.RecurrenceParentID = null;
            foreach (var pair in resources)
            {
                if (string.IsNullOrEmpty(pair.Key.ForeignKeyField)) continue;
                string key = Convert.ToString(Field(item, pair.Key.ForeignKeyField));
                a.Resources.AddRange(pair.Value.Where(r => Convert.ToString(r.Key) == key));
            }
            foreach (string name in CustomAttributeNames)
            {
                object v = Field(item, name.Trim());
                a.Attributes[name.Trim()] = v == null ? null : v.ToString();
            }
            return a;
        }

        /// <summary>The occurrences of a master that touch the visible range; ids are "masterId_n".</summary>
        private IEnumerable<Appointment> Expand(Appointment master)
        {
            RecurrenceRule rule = RecurrenceRule.TryParse(master.RecurrenceRule);
            if (rule == null) yield break;
            TimeSpan length = master.End - master.Start;
            int n = 0;
            foreach (DateTime start in rule.Occurrences)
            {
                if (start >= VisibleRangeEnd) yield break;
                if (start + length > VisibleRangeStart || start >= VisibleRangeStart)
                {
                    Appointment o = master.Clone();
                    o.ID = master.ID + "_" + n;
                    o.Start = start;
                    o.End = start + length;
                    o.RecurrenceState = RecurrenceState.Occurrence;
                    o.RecurrenceParentID = master.ID;
                    yield return o;
                }
                n++;
            }
        }

        #region view state

        private static object[] Pack(Appointment a)
        {
            return new object[]
            {
                a.ID, a.Subject, a.Description, a.Start, a.End, a.RecurrenceRule, a.RecurrenceParentID, (int)a.RecurrenceState,
                a.CssClass, a.ContextMenuID, a.TimeZoneID, a.ToolTip, a.BackColor, a.ForeColor, a.BorderColor,
                a.Resources.Select(r => new object[] { r.Key, r.Text, r.Type, r.CssClass }).ToArray(),
                a.Attributes.Keys.Cast<string>().ToArray(), a.Attributes.Keys.Cast<string>().Select(k => a.Attributes[k]).ToArray()
            };
        }

        private Appointment Unpack(object[] p)
        {
            var a = new Appointment
            {
                Owner = this, ID = p[0], Subject = (string)p[1], Description = (string)p[2], Start = (DateTime)p[3], End = (DateTime)p[4],
                RecurrenceRule = (string)p[5], RecurrenceParentID = p[6], RecurrenceState = (RecurrenceState)(int)p[7], CssClass = (string)p[8],
                ContextMenuID = (string)p[9], TimeZoneID = (string)p[10], ToolTip = (string)p[11],
                BackColor = (System.Drawing.Color)p[12], ForeColor = (System.Drawing.Color)p[13], BorderColor = (System.Drawing.Color)p[14]
            };
            foreach (object[] r in (object[])p[15]) a.Resources.Add(new Resource((string)r[2], r[0], (string)r[1]) { CssClass = (string)r[3] });
            string[] keys = (string[])p[16], values = (string[])p[17];
            for (int i = 0; i < keys.Length; i++) a.Attributes[keys[i]] = values[i];
            return a;
        }

        protected override object SaveViewState()
        {
            return new object[] { base.SaveViewState(), _appointments.Select(Pack).ToArray(), _formState };
        }

        protected override void LoadViewState(object savedState)
        {
            object[] s = (object[])savedState;
            base.LoadViewState(s[0]);
            _appointments = new AppointmentCollection();
            _appointments.AddRange(((object[])s[1]).Cast<object[]>().Select(Unpack));
            _formState = (object[])s[2];
            if (_formState != null) CreateForm(false);
        }

        #endregion

        #region events and the advanced form

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] arg = eventArgument.Split(new[] { ':' }, 2);
            Appointment a = arg.Length > 1 ? _appointments.FindByID(arg[1]) : null;
            Appointment master = a != null && a.RecurrenceState == RecurrenceState.Occurrence ? _appointments.FindByID(a.RecurrenceParentID) : null;
            switch (arg[0])
            {
                case "prev":
                case "next":
                    int sign = arg[0] == "prev" ? -1 : 1;
                    SelectedDate = SelectedView == SchedulerViewType.MonthView ? SelectedDate.AddMonths(sign)
                        : SelectedDate.AddDays(sign * (SelectedView == SchedulerViewType.WeekView || SelectedView == SchedulerViewType.AgendaView ? 7 : 1));
                    Navigated(arg[0]);
                    break;
                case "today":
                    SelectedDate = DateTime.Today;
                    Navigated(arg[0]);
                    break;
                case "view":
                    SelectedView = (SchedulerViewType)Enum.Parse(typeof(SchedulerViewType), arg[1]);
                    Navigated(arg[0]);
                    break;
                case "CommandEdit":
                    if (a == null || AdvancedEditTemplate == null) return;
                    Appointment edited = a;
                    if (master != null)
                    {
                        // Editing one occurrence makes a new exception of its master.
                        edited = a.Clone();
                        edited.ID = null;
                        edited.RecurrenceParentID = master.ID;
                        edited.RecurrenceState = RecurrenceState.Exception;
                        edited.RecurrenceRule = string.Empty;
                    }
                    _formState = new object[] { Pack(edited), master != null ? a.ID : null };
                    CreateForm(true);
                    break;
                case "EditSeries":
                    if (master != null) RaisePostBackEvent("CommandEdit:" + master.ID);
                    break;
                case "CommandDelete":
                    if (a == null) return;
                    if (master != null) UpdateWithException(master, a.Start);
                    else if (AppointmentDelete != null) AppointmentDelete(this, new AppointmentDeleteEventArgs(a));
                    break;
                case "DeleteSeries":
                    if (master != null && AppointmentDelete != null) AppointmentDelete(this, new AppointmentDeleteEventArgs(master));
                    break;
            }
        }

        private void Navigated(string command)
        {
            if (NavigationComplete != null) NavigationComplete(this, new SchedulerNavigationCompleteEventArgs(command));
        }

        private void UpdateWithException(Appointment master, DateTime occurrenceStart)
        {
            RecurrenceRule rule = RecurrenceRule.TryParse(master.RecurrenceRule);
            if (rule == null) return;
            rule.Exceptions.Add(occurrenceStart);
            Appointment modified = master.Clone();
            modified.RecurrenceRule = rule.ToString();
            if (AppointmentUpdate != null) AppointmentUpdate(this, new AppointmentUpdateEventArgs(master, modified));
        }

        private void CreateForm(bool bind)
        {
            Controls.Clear();
            _form = new SchedulerFormContainer(Unpack((object[])_formState[0])) { ID = "Form" };
            AdvancedEditTemplate.InstantiateIn(_form);
            Controls.Add(_form);
            if (bind) _form.DataBind();
        }

        private void CloseForm()
        {
            _formState = null;
            _form = null;
            Controls.Clear();
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs ce = args as CommandEventArgs;
            if (ce == null || _form == null) return false;
            if (ce.CommandName == "Cancel")
            {
                CloseForm();
                return true;
            }
            if (ce.CommandName != "Update" && ce.CommandName != "Insert") return false;
            Page.Validate(ValidationGroup);
            if (!Page.IsValid) return true;

            Appointment original = _form.Appointment, modified = original.Clone();
            IBindableTemplate template = AdvancedEditTemplate as IBindableTemplate;
            if (template != null)
            {
                foreach (DictionaryEntry e in template.ExtractValues(_form)) SetValue(modified, (string)e.Key, e.Value);
            }
            object occurrenceId = _formState[1];
            CloseForm();
            if (occurrenceId != null)
            {
                Appointment occurrence = _appointments.FindByID(occurrenceId);
                UpdateWithException(_appointments.FindByID(original.RecurrenceParentID), occurrence.Start);
                if (AppointmentInsert != null) AppointmentInsert(this, new SchedulerCancelEventArgs(modified));
            }
            else if (original.ID == null)
            {
                if (AppointmentInsert != null) AppointmentInsert(this, new SchedulerCancelEventArgs(modified));
            }
            else if (AppointmentUpdate != null) AppointmentUpdate(this, new AppointmentUpdateEventArgs(original, modified));
            return true;
        }

        /// <summary>Applies one two-way bound value: an appointment property, or an attribute ("Attributes['Name']" or the bare name).</summary>
        private static void SetValue(Appointment a, string name, object value)
        {
            string text = value == null ? null : Convert.ToString(value);
            switch (name)
            {
                case "Subject": a.Subject = text; break;
                case "Description": a.Description = text; break;
                case "Start": a.Start = Convert.ToDateTime(value); break;
                case "End": a.End = Convert.ToDateTime(value); break;
                case "RecurrenceRule": a.RecurrenceRule = text ?? string.Empty; break;
                case "TimeZoneID": a.TimeZoneID = text; break;
                default:
                    if (name.StartsWith("Attributes[")) name = name.Substring(11, name.Length - 12).Trim('\'', '"', '\\');
                    a.Attributes[name] = text;
                    break;
            }
        }

        #endregion

        #region rendering

        private IEnumerable<Appointment> Visible()
        {
            IEnumerable<Appointment> shown = _appointments.Where(a => a.RecurrenceState != RecurrenceState.Master
                && a.Start < VisibleRangeEnd && (a.End > VisibleRangeStart || a.Start >= VisibleRangeStart));
            return shown.OrderBy(a => a.Start);
        }

        private static string ResourceText(Appointment a) { return a.Resources.Count > 0 ? a.Resources[0].Text : ""; }

        private string DomId(Appointment a) { return ClientID + "_apt_" + Convert.ToString(a.ID).Replace(' ', '_'); }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (_form != null) return;
            foreach (Appointment a in Visible())
            {
                a.DomElements.Clear();
                a.DomElements.Add(DomId(a));
                if (AppointmentCreated != null) AppointmentCreated(this, new AppointmentCreatedEventArgs(a));
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, ("RadScheduler " + CssClass).Trim());
            if (OverflowBehavior == OverflowBehavior.Auto && !Height.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Overflow, "auto");
        }

        private void Link(HtmlTextWriter w, string argument, string text, string cssClass = null)
        {
            if (!string.IsNullOrEmpty(cssClass)) w.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            w.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, argument, true));
            w.RenderBeginTag(HtmlTextWriterTag.A);
            w.WriteEncodedText(text);
            w.RenderEndTag();
            w.Write(" ");
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            if (_form != null)
            {
                _form.RenderControl(w);
                return;
            }
            if (ShowHeader)
            {
                w.AddAttribute(HtmlTextWriterAttribute.Class, "rsHeader");
                w.RenderBeginTag(HtmlTextWriterTag.Div);
                Link(w, "prev", "\u00ab");
                Link(w, "today", "Today");
                Link(w, "next", "\u00bb");
                w.WriteEncodedText(VisibleRangeStart.ToString("D", Culture) +
                    (VisibleRangeEnd > VisibleRangeStart.AddDays(1) ? " - " + VisibleRangeEnd.AddDays(-1).ToString("D", Culture) : "") + " ");
                if (ShowViewTabs)
                    foreach (SchedulerViewType v in Enum.GetValues(typeof(SchedulerViewType)))
                        Link(w, "view:" + v, v.ToString().Replace("View", ""), v == SelectedView ? "rsSelected" : null);
                w.RenderEndTag();
            }

            bool slotted = SelectedView != SchedulerViewType.MonthView && SelectedView != SchedulerViewType.AgendaView;
            TimeSpan first = ShowFullTime ? TimeSpan.Zero : DayStartTime, last = ShowFullTime ? TimeSpan.FromDays(1) : DayEndTime;
            if (!slotted || last <= first) { first = TimeSpan.Zero; last = TimeSpan.FromDays(1); }
            var slots = new List<TimeSpan>();
            // Rows are fixed at one hour each in this stub. The Telerik control sizes its time
            // slots by MinutesPerRow, which is 30 minutes by default.
            for (TimeSpan t = first; t < last; t += TimeSpan.FromHours(1)) slots.Add(t);
            if (!slotted) slots = new List<TimeSpan> { TimeSpan.Zero };
            List<Appointment> shown = Visible().ToList();

            w.AddAttribute(HtmlTextWriterAttribute.Class, "rsContent");
            w.RenderBeginTag(HtmlTextWriterTag.Table);
            if (slotted)
            {
                w.RenderBeginTag(HtmlTextWriterTag.Tr);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.RenderEndTag();
                foreach (TimeSpan t in slots)
                {
                    w.RenderBeginTag(HtmlTextWriterTag.Th);
                    w.WriteEncodedText(DateTime.Today.Add(t).ToString("t", Culture));
                    w.RenderEndTag();
                }
                w.RenderEndTag();
            }
            // GroupBy "Flow" gives a row per resource and day (resource first), "Date, Flow" a row per day and resource.
            var days = new List<DateTime>();
            for (DateTime day = VisibleRangeStart; day < VisibleRangeEnd; day = day.AddDays(1)) days.Add(day);
            var groups = GroupBy.Contains("Flow") ? shown.Select(ResourceText).Distinct().OrderBy(t => t).ToList() : new List<string>();
            if (groups.Count == 0) groups.Add(null);
            var rows = GroupBy.StartsWith("Date") || groups[0] == null ? days.SelectMany(d => groups.Select(g => Tuple.Create(d, g)))
                : groups.SelectMany(g => days.Select(d => Tuple.Create(d, g)));
            foreach (var row in rows)
            {
                DateTime day = row.Item1;
                w.RenderBeginTag(HtmlTextWriterTag.Tr);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.WriteEncodedText(day.ToString("ddd d MMM", Culture) + (row.Item2 == null ? "" : " " + row.Item2));
                w.RenderEndTag();
                for (int i = 0; i < slots.Count; i++)
                {
                    var slot = new TimeSlot { Start = day + slots[i], End = slotted ? day + slots[i] + TimeSpan.FromHours(1) : day.AddDays(1), CssClass = "rsSlot" };
                    if (slot.Start.TimeOfDay >= WorkDayStartTime && slot.Start.TimeOfDay < WorkDayEndTime) slot.CssClass += " rsWorkHour";
                    if (TimeSlotCreated != null) TimeSlotCreated(this, new TimeSlotCreatedEventArgs(slot));
                    w.AddAttribute(HtmlTextWriterAttribute.Class, slot.CssClass);
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    // Each appointment goes in the slot of its start on that day; earlier or later ones go to the first or last slot.
                    DateTime from = i == 0 ? day : slot.Start, to = i == slots.Count - 1 ? day.AddDays(1) : slot.End;
                    foreach (Appointment a in shown)
                    {
                        DateTime s = a.Start < VisibleRangeStart ? VisibleRangeStart : a.Start;
                        if (s >= from && s < to && a.Visible && (row.Item2 == null || ResourceText(a) == row.Item2)) RenderAppointment(w, a);
                    }
                    w.RenderEndTag();
                }
                w.RenderEndTag();
            }
            w.RenderEndTag();
        }

        private void RenderAppointment(HtmlTextWriter w, Appointment a)
        {
            w.AddAttribute(HtmlTextWriterAttribute.Id, DomId(a));
            w.AddAttribute(HtmlTextWriterAttribute.Class, ("rsApt " + a.CssClass).Trim());
            if (!string.IsNullOrEmpty(a.ToolTip)) w.AddAttribute(HtmlTextWriterAttribute.Title, a.ToolTip);
            if (!a.BackColor.IsEmpty) w.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, System.Drawing.ColorTranslator.ToHtml(a.BackColor));
            if (!a.ForeColor.IsEmpty) w.AddStyleAttribute(HtmlTextWriterStyle.Color, System.Drawing.ColorTranslator.ToHtml(a.ForeColor));
            if (!a.BorderColor.IsEmpty) w.AddStyleAttribute("border", "1px solid " + System.Drawing.ColorTranslator.ToHtml(a.BorderColor));
            w.RenderBeginTag(HtmlTextWriterTag.Div);
            w.WriteEncodedText(a.Start.ToString("t", Culture) + "-" + a.End.ToString("t", Culture) + " " + a.Subject);
            if (ShowResourceHeaders && a.Resources.Count > 0 && !GroupBy.Contains("Flow")) w.WriteEncodedText(" (" + ResourceText(a) + ")");
            w.Write(" ");
            if (!ReadOnly)
            {
                string id = Convert.ToString(a.ID);
                RadSchedulerContextMenu menu = _menus.FirstOrDefault(m => m.ID == a.ContextMenuID);
                if (menu != null) menu.RenderItems(w, this, id);
                else
                {
                    Link(w, "CommandEdit:" + id, "Edit");
                    Link(w, "CommandDelete:" + id, "Delete");
                }
                if (a.RecurrenceState == RecurrenceState.Occurrence)
                {
                    Link(w, "EditSeries:" + id, "Edit series");
                    Link(w, "DeleteSeries:" + id, "Delete series");
                }
            }
            w.RenderEndTag();
        }

        internal void RenderCommandLink(HtmlTextWriter w, string argument, string text) { Link(w, argument, text); }

        #endregion
    }
}
