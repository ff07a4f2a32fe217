using System.Web;

namespace Flow.Common
{

    /// <summary>  This class is investigates the current serial number and determines
    /// * Is it a valid serial number
    /// * Does it expire and if so, when
    /// * Key Features
    /// * Number of svailable channels
    /// data is public and can be used for various purposes.
    /// It derives from the serial decode class which does all the hard work force on this class to focus
    /// only on what the serial number can supply
    /// </summary>
    public class Serial : SerialDecode
    {
        private readonly FlowPreferences p = new FlowPreferences(false);

        public Serial()
        {
            Serial = p.PreferenceKeyString("Serial");
            if (IsValid)
            {
                if (HttpContext.Current.Application["LoadingIcon"] == null)
                {
                    HttpContext.Current.Application["LoadingIcon"] = "~/images/shots/loading_" + GetOptionString + ".gif";
                }
            }
        }
    }
}
