// Stand-in for the commercial Telerik.Web.UI scheduler data types, written from the project's callers only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class Appointment
    {
        private AttributeCollection _attributes = new AttributeCollection(new StateBag(true));

        public Appointment()
        {
            Visible = true;
            Resources = new ResourceCollection();
            DomElements = new List<string>();
        }

        public object ID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string ToolTip { get; set; }
        public Color BackColor { get; set; }
        public Color ForeColor { get; set; }
        public Color BorderColor { get; set; }
        public string CssClass { get; set; }
        public string RecurrenceRule { get; set; }
        public object RecurrenceParentID { get; set; }
        public RecurrenceState RecurrenceState { get; set; }
        public ResourceCollection Resources { get; set; }
        public RadScheduler Owner { get; set; }
        public string ContextMenuID { get; set; }
        public string TimeZoneID { get; set; }
        public bool Visible { get; set; }
        /// <summary>Client ids of the HTML elements the scheduler rendered for this appointment.</summary>
        public List<string> DomElements { get; private set; }
        /// <summary>Custom values (string to string); missing keys read as null.</summary>
        public AttributeCollection Attributes { get { return _attributes; } }

        internal Appointment Clone()
        {
            Appointment a = (Appointment)MemberwiseClone();
            a.Resources = new ResourceCollection();
            a.Resources.AddRange(Resources);
            a.DomElements = new List<string>();
            a._attributes = new AttributeCollection(new StateBag(true));
            foreach (string k in _attributes.Keys) a.Attributes[k] = _attributes[k];
            return a;
        }
    }

    public class AppointmentCollection : List<Appointment>
    {
        /// <summary>Finds an appointment by its key compared as text, so an int and its string both match.</summary>
        public Appointment FindByID(object id)
        {
            string key = Convert.ToString(id);
            return this.FirstOrDefault(a => a.ID != null && Convert.ToString(a.ID) == key);
        }
    }

    public class Resource
    {
        public Resource() { }
        public Resource(string type, object key, string text) { Type = type; Key = key; Text = text; }
        public object Key { get; set; }
        public string Text { get; set; }
        public string Type { get; set; }
        public string CssClass { get; set; }
    }

    public class ResourceCollection : List<Resource> { }

    public class ResourceType
    {
        public ResourceType() { }
        public ResourceType(string name) { Name = name; }
        public ResourceType(string name, bool allowMultipleValues) : this(name) { AllowMultipleValues = allowMultipleValues; }
        public string Name { get; set; }
        public bool AllowMultipleValues { get; set; }
        public object DataSource { get; set; }
        public string KeyField { get; set; }
        public string TextField { get; set; }
        public string ForeignKeyField { get; set; }
    }

    public class ResourceTypeCollection : List<ResourceType> { }

    /// <summary>Data source a RadScheduler reads when it has no DataSource of its own.</summary>
    public abstract class DbSchedulerProviderBase
    {
        /// <summary>
        /// Only these three reading methods are declared here, while Telerik's provider base also
        /// requires Insert, Update and Delete, so a provider written against this stub cannot save
        /// appointment changes.
        /// </summary>
        public abstract IEnumerable<Appointment> GetAppointments(RadScheduler owner);
        public abstract IEnumerable<Resource> GetResourcesByType(RadScheduler owner, string resourceType);
        public abstract IEnumerable<ResourceType> GetResourceTypes(RadScheduler owner);
    }
}
