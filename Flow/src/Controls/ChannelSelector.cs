/*
 * Handler signature for channel changes; FCS1_OnChannelChanged on the scheduling pages fits it.
 */
namespace Flow.Controls
{
    public delegate void ChannelChangedEventHandler(object sender, ChannelChangedEventArgs e);
}
