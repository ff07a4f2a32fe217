namespace Flow.Controls
{
    public partial class Flow_ChannelSelector
    {
        protected global::System.Web.UI.WebControls.DropDownList drp_channel;
    }
}
