/*
 * Exception type that tags itself by storing "True" under RecordedKey in its Data dictionary in
 * every constructor, so code that inspects Data can recognize it.
 */
using System;
using System.Runtime.Serialization;

namespace Flow.Common
{
    [Serializable]
    public class RecordedException: System.Exception
    {
        public static string RecordedKey = "FlowRecorded";
        public RecordedException() { Data.Add(RecordedKey, "True"); }
        public RecordedException(string message) : base(message) { Data.Add(RecordedKey, "True"); }
        public RecordedException(string message, Exception inner) : base(message, inner) { Data.Add(RecordedKey, "True"); }
        /// <summary>
        /// Uses the indexer rather than Add because deserialized Data may already hold the key, and
        /// Add would throw on a duplicate.
        /// </summary>
        protected RecordedException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) { Data[RecordedKey] = "True"; }
    }
}
