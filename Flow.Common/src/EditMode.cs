/*
 * Serializable enum of the three editing modes, each with a Description attribute text.
 */
using System;
using System.ComponentModel;

namespace Flow.Common
{
    [Serializable]
    public enum EditMode
    {
        [Description("Editing a single record at a time.")]
        Edit,
        [Description("Adding a new record.")]
        Insert,
        [Description("Editing multiple records at the same time.")]
        EditMultiple
    }
}
