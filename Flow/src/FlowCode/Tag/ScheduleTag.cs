namespace Flow.FlowCode.Tag
{
    /// <summary>
    /// A `master_schedule_tag` row: the value given to a resource's dynamic field (Tag.Id is the
    /// id of the row in TagTable_tag) for one master schedule item.
    /// </summary>
    public class ScheduleTag
    {
        public int Id { get; set; }
        public int ScheduleId { get; set; }
        public Tag Tag { get; set; } = new Tag();
        public string Value { get; set; }
        public string TagTable { get; set; }
    }
}
