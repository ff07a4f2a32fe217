/*
 * ResourceItemSource is a static cache of master_schedule_resource_types rows. Refresh fills it in
 * display order, keeping only the types whose feature the serial enables. ResourceItemCollection
 * holds a comma-separated list of resource type names, which comes from the enabled serial
 * features, from the caller, or from a TalmeviaType mapping. GetCollection filters the cache by
 * that list and by the serial's disabled feature names; it reads only the cache and never queries
 * the database itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Flow.Common;
using MySql.Data.MySqlClient;

namespace Flow.FlowCode
{

    public class ResourceItem
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ResourceTypeName { get; set; }
        public string ResourceBackColor { get; set; }
        public string ResourceForeColor { get; set; }
        public string ResourceBorderColor { get; set; }
        public string ResourceCss { get; set; }
        public int ResourceDisplayOrder { get; set; }
        public bool DisplaysEndTime { get; set; }

        /// <summary>
        /// Chains to the four-argument constructor for id, name, type name and CSS, then sets the
        /// remaining fields.
        /// </summary>
        public ResourceItem(int IdIn, string NameIn, string ResourceTypeNameIn,
            string ResourceBackColorIn, string ResourceForeColorIn, string ResourceBorderColorIn,
            string ResourceCssIn, int ResourceDisplayOrderIn, bool showEndTime) : this (IdIn, NameIn, ResourceTypeNameIn, ResourceCssIn)
        {
            ResourceBackColor = ResourceBackColorIn;
            ResourceForeColor = ResourceForeColorIn;
            ResourceBorderColor = ResourceBorderColorIn;
            ResourceDisplayOrder = ResourceDisplayOrderIn;
            DisplaysEndTime = showEndTime;
        }

        public ResourceItem(int IdIn, string NameIn, string ResourceTypeNameIn, string ResourceCssIn)
        {
            Id = IdIn;
            Name = NameIn;
            ResourceTypeName = ResourceTypeNameIn;
            ResourceCss = ResourceCssIn;
        }
    }

    public class ResourceItemCollection
    {
        public string RequestedResourceList { get; set; }

        /// <summary>
        /// The initializer creates a Serial for every instance before any constructor body runs.
        /// LoadResources later reads it again for the disabled feature names.
        /// </summary>
        private readonly Serial SystemSerial = new Serial();
        public ResourceItemCollection()
        {
            RequestedResourceList = "";
            // Each enabled feature that is not in DisabledFeatures is appended as its enum name
            // plus a comma. Features named A and B give "A,B,", which the trim below turns into
            // "A,B"; with no features the list stays empty.
            foreach (var feat in SystemSerial.GetFeatures)
            {
                if (!SystemSerial.DisabledFeatures.Contains(feat))
                {
                    RequestedResourceList += ((SerialEnum.TalmeviaFeatures)feat) + ",";
                }
            }
            // Remove trailing comma
            RequestedResourceList = RequestedResourceList.TrimEnd(',');
        }

        public ResourceItemCollection(string requestedResourceFilterListIn)
        {
            // Null or empty input leaves the property at its current value, which is null here.
            // LoadResources treats null as an empty list, so no items match.
            RequestedResourceList = (requestedResourceFilterListIn != "" && requestedResourceFilterListIn != null)
                ? requestedResourceFilterListIn.Replace(" ", "")
                : RequestedResourceList; //removes spaces
        }

        /// <summary>
        /// Maps each TalmeviaType to the resourceType name stored in the database. Note that
        /// Lower3rds maps to "TimedSnipe" and Lower3rdTails to "Snipe".
        /// </summary>
        public ResourceItemCollection(TalmeviaType t)
        {
            // Any other TalmeviaType throws an ArgumentException that names parameter t.
            switch (t)
            {
                case TalmeviaType.Bugs:
                    RequestedResourceList = "Bug";
                    break;
                case TalmeviaType.Bumpers:
                    RequestedResourceList = "Bumper";
                    break;
                case TalmeviaType.Lower3rds:
                    RequestedResourceList = "TimedSnipe";
                    break;
                case TalmeviaType.Lower3rdTails:
                    RequestedResourceList = "Snipe";
                    break;
                case TalmeviaType.Nexts:
                    RequestedResourceList = "NextUp";
                    break;
                case TalmeviaType.Programs:
                    RequestedResourceList = "Program";
                    break;
                default:
                    throw new ArgumentException("Unexpected TalmeviaType in ResourceItemCollection constructor.", "t");
            }
        }

        List<ResourceItem> LoadResources()
        {
            var rl = new List<ResourceItem>();
            // A null or empty list yields no names, so the result is empty. Otherwise names are
            // split on commas without trimming and must match ResourceTypeName exactly.
            List<string> iList = string.IsNullOrEmpty(RequestedResourceList) ? new List<string>() : RequestedResourceList.Split(',').ToList();

            // Resources are taken from the cached list in ResourceItemSource
            foreach (var mri in ResourceItemSource.ItemList)
            {
                bool inList = iList.Contains(mri.ResourceTypeName);
                // An item is kept only if its type name is requested and is not among the serial's
                // disabled feature names. For example, with "Bug,Snipe", a Snipe item is dropped
                // when Snipe is disabled. Kept items stay in the cache's display order.
                bool serialLocked = SystemSerial.DisabledFeatureNames.Contains(mri.ResourceTypeName);
                if (inList && !serialLocked)
                {
                    rl.Add(mri);
                }
            }
            return rl;
        }

        /// <summary>
        /// Rebuilt on every access from the current cache, so the result reflects the latest
        /// Refresh.
        /// </summary>
        public List<ResourceItem> GetCollection
        {
            get { return LoadResources(); }
        }
    }

    public static class ResourceItemSource
    {
        //this static class is a cache of the resource types enabled by the serial;
        // Refresh reloads it from the database.
        private static readonly Dictionary<int, string> resourceCss = new Dictionary<int, string>();
        /// <summary>
        /// Type names in the order the rows were read, which is ascending resourceDisplayOrder.
        /// </summary>
        private static readonly List<string> resourceTypes = new List<string>();
        private static readonly Dictionary<int, bool> resourceEndTimes = new Dictionary<int, bool>();
        private static readonly List<ResourceItem> _items = new List<ResourceItem>();

        public static Dictionary<int, string> Css
        {
            get { return resourceCss; }
        }
        public static List<string> DisplayOrderNames
        {
            get { return resourceTypes; }
        }
        public static Dictionary<int, bool> EndTimeDisplay
        {
            get { return resourceEndTimes; }
        }

        public static List<ResourceItem> ItemList
        {
            get { return _items; }
        }

        public static void Refresh()
        {
            var serial = new Serial();
            // With an invalid serial, nothing is cleared or loaded, and the previous cache
            // contents stay.
            if (serial.IsValid)
            {
                List<SerialEnum.TalmeviaFeatures> _enabledSerial = serial.GetFeatures.ConvertAll(x => (SerialEnum.TalmeviaFeatures)x);
                using (MySqlConnection conn = QuickDataHelper.GetMySqlServerDBConnection("FlowConnection"))
                {
                    conn.Open();
                    using (MySqlDataReader rdr = QuickDataHelper.GetMySqlDataReader(
                        conn,
                        "SELECT `ID`, `name`, `resourceType`, `resourceCSS`, `resourceBackColor`, `resourceForeColor`, `resourceBorderColor`, `resourceDisplayOrder`, `displaysEndTime` " +
                        "FROM `master_schedule_resource_types` ORDER BY `resourceDisplayOrder` ASC"))
                    {
                        // Clearing happens only after the reader is open, so a failed connection
                        // or query leaves the old cache untouched.
                        _items.Clear();
                        resourceCss.Clear();
                        resourceTypes.Clear();
                        resourceEndTimes.Clear();
                        while (rdr.Read())
                        {
                            int id = rdr.GetInt32("ID");
                            string resourceTypeName = rdr.GetString("resourceType");
                            // A resourceType that is not a TalmeviaFeatures name makes Enum.Parse
                            // throw. The refresh then ends with only the rows read so far in the
                            // cache.
                            var type = (SerialEnum.TalmeviaFeatures)Enum.Parse(typeof(SerialEnum.TalmeviaFeatures), resourceTypeName);
                            // Rows whose feature the serial does not enable are skipped and appear
                            // in none of the four collections.
                            if (!_enabledSerial.Contains(type))
                                continue;
                            var mri = new ResourceItem(id, rdr.GetString("name"), resourceTypeName,
                                rdr.GetString("resourceBackColor"), rdr.GetString("resourceForeColor"),
                                rdr.GetString("resourceBorderColor"), rdr.GetString("resourceCSS"),
                                rdr.GetInt32("resourceDisplayOrder"), rdr.GetBoolean("displaysEndTime"));
                            // Each kept row is added to all four collections together. Css and
                            // EndTimeDisplay are keyed by id, so a duplicate ID would throw on
                            // Add.
                            resourceCss.Add(id, mri.ResourceCss);   //convenience collection
                            resourceTypes.Add(type.ToString());     //convenience collection
                            resourceEndTimes.Add(id, mri.DisplaysEndTime);
                            _items.Add(mri);
                        }
                    }
                    conn.Close();
                }
            }
        }
    }
}
