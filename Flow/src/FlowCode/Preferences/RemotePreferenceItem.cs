/*
 * Serializable holder for one preference: a key name, a group name and an untyped value, all three
 * exposed as data-contract members. The empty constructor leaves all three null.
 */
using System.Runtime.Serialization;

namespace Flow.FlowCode.Preferences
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
        {}

        public RemotePreferenceItem(string kNameIn, string kGroupNameIn, object kValueIn)
        {
            KeyName = kNameIn;
            KeyGroupName = kGroupNameIn;
            KeyValue = kValueIn;
        }
    }
}
