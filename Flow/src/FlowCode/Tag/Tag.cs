using Flow.Common;

namespace Flow.FlowCode.Tag
{
    /// <summary>
    /// A dynamic field definition (a `tag_group_key` row): Key is its automation name, Name its
    /// display name. Group is never null.
    /// </summary>
    public class Tag : BaseObject
    {
        public string Key { get; set; }
        public string DataType { get; set; }
        public TagGroup Group { get; set; } = new TagGroup();
    }
}
