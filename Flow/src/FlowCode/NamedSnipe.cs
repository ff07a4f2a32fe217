using System;
using System.Collections.Generic;
using Flow.Common;

namespace Flow.FlowCode
{
    /// <summary>
    /// A `snipe_named` row: a shared snipe with its own name, client, times and dynamic field
    /// values, shown on all channels or on the channels linked in `snipe_named_channel`.
    /// </summary>
    [Serializable]
    public class NamedSnipe : BaseObject
    {
        public string Description { get; set; }
        public int? ClientId { get; set; }
        public TimeSpan? TagTime { get; set; }
        public int SnipeId { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? Expiry { get; set; }
        public bool AllChannels { get; set; }
        public bool HasNextTags { get; set; }
        public int DynamicTagCount { get; set; }
    }

    /// <summary>
    /// A named snipe as listed per channel, with the names joined from the snipe, client and
    /// channel tables.
    /// </summary>
    [Serializable]
    public class ChannelNamedSnipe : NamedSnipe
    {
        public string SnipeName { get; set; }
        public string ClientName { get; set; }
        public string ClientCode { get; set; }
        public int ChannelId { get; set; }
        public string ChannelName { get; set; }
        public List<string> ChannelNames { get; set; }
    }
}
