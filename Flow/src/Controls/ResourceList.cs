/*
 * Handler signature for resource changes, matched by the scheduling pages' selection handlers.
 */
namespace Flow.Controls
{
    public delegate void ResourceChangedEventHandler(object sender, ResourceChangedEventArgs e);
}
