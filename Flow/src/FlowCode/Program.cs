using System;
using Flow.Common;

namespace Flow.FlowCode
{
    /// <summary>
    /// A row of the `program` table. Duration is in minutes.
    /// </summary>
    [Serializable]
    public class Program : BaseObject
    {
        public Program()
        {
        }

        public int Duration { get; set; }
        public string Rating { get; set; }
        public string ShortName { get; set; }
        public string NameLine1 { get; set; }
        public string NameLine2 { get; set; }
        public string Hashtag { get; set; }
    }
}
