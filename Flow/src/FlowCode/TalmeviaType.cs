/*
 * Kinds of schedulable item, with display text in each Description attribute; values are explicit
 * and skip 5 and 6, so member order does not affect them.
 */
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;


namespace Flow.FlowCode
{
    public enum TalmeviaType {
        [Description("Bug")]
        Bugs = 1,
        [Description("Timed Snipe")]
        Lower3rds = 2,
        [Description("Next Up")]
        Nexts = 3,
        [Description("Program")]
        Programs = 4,
        [Description("Bumper")]
        Bumpers = 7,
        [Description("Snipe")]
        Lower3rdTails = 8,
        [Description("Shared Snipe")]
        SharedSnipe = 9
    }
}
