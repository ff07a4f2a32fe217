/*
 * Distinguishes inserting a new scheduler entry from editing one, fixed at 0 and 1.
 */
namespace Flow.Controls.Scheduler
{
    public enum AdvancedFormMode
    {
        Insert = 0,
        Edit = 1
    }
}
