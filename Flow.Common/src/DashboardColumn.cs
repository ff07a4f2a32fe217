/*
 * Names the two dashboard columns, A and B, with implicit values 0 and 1.
 */
namespace Flow.Common
{
    public enum DashboardColumn
    {
        A,
        B
    }
}
