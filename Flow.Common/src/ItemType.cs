/*
 * Serializable two-value enum, Normal and Alternating, each carrying a Description text.
 */
using System;
using System.ComponentModel;

namespace Flow.Common
{
    [Serializable]
    public enum ItemType
    {
        [Description("Normal item")]
        Normal,
        [Description("Alternating item")]
        Alternating
    }
}
