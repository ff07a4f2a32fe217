/*
 * Handler signature for tag edits; the scheduling pages' TagEditor_OnTagsChanged matches it.
 */
using System.Web.UI;

namespace Flow.Controls.Tags
{
    public delegate void TagsChangedEventHandler(object sender, TagsChangedEventArgs e);
}
