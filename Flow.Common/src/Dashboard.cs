/*
 * Collects dashboard groups and the links shown in them. Groups are registered first with
 * Add(DashboardGroupItem). Add(string, DashboardItem) then screens each link against the signed-in
 * user's token and the licensed features, and appends the links that pass to the named group.
 * GetGroups returns one column's groups sorted by Order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Flow.Common
{
    /// <summary>
    /// Groups of dashboard links. An item is kept only when the user's group holds its token and,
    /// if it names features, the serial licenses one of them that is not disabled.
    /// </summary>
    public class Dashboard
    {
        private readonly List<DashboardGroupItem> groups = new List<DashboardGroupItem>();
        /// <summary>
        /// Consulted for every item that names features, and each Dashboard makes its own.
        /// </summary>
        private readonly Serial serial = new Serial();

        public void Add(DashboardGroupItem group)
        {
            groups.Add(group);
        }

        public void Add(string group, DashboardItem item)
        {
            if (!FlowUser.HasToken(item.Token))
                return;
            // A null Features list skips this check, but an empty, non-null list drops the item
            // because Any finds no feature.
            if (item.Features != null && !item.Features.Any(f => serial.HasFeature(f) && !serial.DisabledFeatures.Contains(f)))
                return;
            // Throws InvalidOperationException when no group with this name was added first, so
            // groups must be registered before their items.
            DashboardGroupItem g = groups.First(x => x.Name == group);
            // Order is the item's position in its group, taken before the add: the first kept item
            // gets 0 and the second gets 1.
            item.Order = g.Items.Count;
            g.Items.Add(item);
        }

        public List<DashboardGroupItem> GetGroups(DashboardColumn col)
        {
            return groups.Where(g => g.Column == col).OrderBy(g => g.Order).ToList();
        }
    }

    public class DashboardGroupItem
    {
        public DashboardGroupItem(string name, int order, DashboardColumn col)
        {
            Name = name;
            Order = order;
            Column = col;
            Items = new List<DashboardItem>();
        }

        public string Name { get; set; }
        public int Order { get; set; }
        public DashboardColumn Column { get; set; }
        public List<DashboardItem> Items { get; private set; }
    }

    public class DashboardItem
    {
        public DashboardItem(string name, string link, SecurityToken token, string icon, string helpSection, string helpTopic, List<object> features = null)
        {
            Name = name;
            Link = link;
            Token = token;
            Icon = icon;
            HelpSection = helpSection;
            HelpTopic = helpTopic;
            Features = features;
        }

        public string Name { get; set; }
        public string Link { get; set; }
        public SecurityToken Token { get; set; }
        public string Icon { get; set; }
        public string HelpSection { get; set; }
        public string HelpTopic { get; set; }
        public List<object> Features { get; set; }
        public int Order { get; set; }
    }
}
