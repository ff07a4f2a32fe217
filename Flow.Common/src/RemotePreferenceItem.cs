/*
 * Data contract carrying one preference across a serializer as a key name, a group name and a
 * value. The parameterless constructor leaves all three null.
 */
using System.Runtime.Serialization;

namespace Flow.Common
{
    [DataContract]
    public class RemotePreferenceItem
    {
        [DataMember]
        public string KeyName;

        [DataMember]
        public string KeyGroupName;

        [DataMember]
        public object KeyValue;

        public RemotePreferenceItem()
        { }

        public RemotePreferenceItem(string kNameIn, string kGroupNameIn, object kValueIn)
        {
            KeyName = kNameIn;
            KeyGroupName = kGroupNameIn;
            KeyValue = kValueIn;
        }
    } // end RemotePreferenceItem

} // end namespace Flow.Common
