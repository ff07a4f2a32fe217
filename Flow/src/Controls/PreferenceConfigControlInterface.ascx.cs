/*
 * Lets a user browse, filter and edit stored preference keys through a Telerik list box and an
 * editor panel that changes with the value's type. Every rebind goes through LoadPrefs, which
 * first refreshes the cached preference sources and the application-wide HTTPS settings, then
 * binds the key list and tries to keep the previous selection. ConfigKeyChosen shows the one input
 * that matches the runtime type of the selected key's value. UpdateToNewValue reads that same
 * input back, switching on the same type name. ChangeBackToDefault copies the default value into
 * the current value, and both commit paths end by calling LoadPrefs with the current filter text.
 */
namespace Flow.Controls
{
    using System;
    using System.Linq;
    using System.Web;

    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Flow.Common;
    using Flow.FlowCode;
    using Telerik.Web.UI;

    public partial class PreferenceConfigControlInterface : System.Web.UI.UserControl
    {
        /// <summary>
        /// One instance per control instance, built over a fresh preferences source; the handlers
        /// below look up the selected key by name in its PreferenceKeyList.
        /// </summary>
        private Flow.Common.ProductSwitchPreferenceConfigControl stpc = new Flow.Common.ProductSwitchPreferenceConfigControl(new TalmeviaPreferences());
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request binds the unfiltered list; on postbacks the event handlers
            // decide when to rebind.
            if (!IsPostBack) { LoadPrefs(""); }
        }
        protected void btn_filter_Click(object sender, EventArgs e)
        {
            // The filter text is passed through to GetPreferenceKeyList, so the same text also
            // drives the rebinds that follow each commit.
            LoadPrefs(txt_filter.Text);
        }
        protected void LoadPrefs(string filter = "")
        {
            // Both refreshes run before binding, so the list reflects values that the calling
            // handlers have just committed.
            FlowPrefRefresh();
            TalmeviaPreferencesStatic.Refresh();
            // The selected key is captured before DataBind replaces the items so it can be
            // selected again afterwards.
            string v= lst_prefs.SelectedValue;
            lst_prefs.DataSource = stpc.GetPreferenceKeyList(filter);
            lst_prefs.DataBind();
            // An empty previous selection leaves the editor panel as it was. A key that the new
            // filter no longer lists hides the panel, so no editor stays open for a key that
            // cannot be selected.
            if (!String.IsNullOrEmpty(v))
            {
                if (lst_prefs.FindItemByValue(v) != null)
                {
                    lst_prefs.SelectedValue = v;
                }
                else {
                    div_configChange.Visible = false;
                }
            }
        }
        protected void ChangeBackToDefault(object sender, EventArgs e) {
            // SingleOrDefault gives null when no key has the selected name and throws if two keys
            // share it.
            PreferencesItem currentKey = stpc.PreferenceKeyList.Where(v => v.Name == lst_prefs.SelectedValue).SingleOrDefault();
            if (currentKey != null) {
                // Only the value is changed on the existing item, so CommitKey receives all its
                // other fields unchanged.
                currentKey.PrefValue = currentKey.DefaultPrefValue;
                stpc.CommitKey(currentKey);
                // Each action clears the other feedback label so only one message shows at a time.
                lbl_defaultfeedback.Text = "The preference value was reset to default.";
                lbl_feedback.Text = "";
            }
            // Rebinds even when no key matched, keeping the list in step with the stored
            // preferences.
            LoadPrefs(txt_filter.Text);
        }

        /// <summary>
        /// Taking dynamic makes GetType run on the runtime value, so a boxed 5 yields "Int32". The
        /// short name is the key for both type switches in this class, and a null value yields
        /// "null", which falls to their default branches.
        /// </summary>
        private string GetValueTypeName(dynamic obj) {
            return obj == null ? "null" : obj.GetType().Name;
        }

        protected void UpdateToNewValue(object sender, EventArgs e) {
            PreferencesItem oldPrefItem = stpc.PreferenceKeyList.Where(w => w.Name == lst_prefs.SelectedValue).SingleOrDefault();
            // The new item copies product, name, user name and description from the old one. Its
            // value starts null and is set by the switch below, and null is passed in the slot
            // where the default value would go.
            PreferencesItem newPrefItem = new PreferencesItem(oldPrefItem.ProductName, oldPrefItem.Name, null, true, oldPrefItem.UserName, null, oldPrefItem.Description);

            switch (GetValueTypeName(oldPrefItem.PrefValue))
            {
                case "String":
                    newPrefItem.PrefValue = txt_keystring.Text;
                    break;
                case "Int32":
                    // A blank numeric box is rejected before conversion, and the method returns
                    // without committing anything.
                    if (string.IsNullOrWhiteSpace(txt_keynumericstring.Text))
                    {
                        lbl_feedback.Text = "The preference value was invalid.";
                        lbl_defaultfeedback.Text = "";
                        return;
                    }
                    newPrefItem.PrefValue = Convert.ToInt32(txt_keynumericstring.Text);
                    break;
                case "Boolean":
                    // A selected value of "TRUE" maps to true and any other value maps to false.
                    newPrefItem.PrefValue = (drp_keyboolean.SelectedValue == "TRUE" ? true : false);
                    break;
                case "TimeSpan":
                    // The input is rejected only when all three parts are blank. A blank part next
                    // to filled ones is written back as 0 below, so hour blank, minute 30 and
                    // second blank gives 00:30:00.
                    if (string.IsNullOrWhiteSpace(txt_keytimespanHour.Text) && string.IsNullOrWhiteSpace(txt_keytimespanMinute.Text) && string.IsNullOrWhiteSpace(txt_keytimespanSecond.Text))
                    {
                        lbl_feedback.Text = "The preference value was invalid.";
                        lbl_defaultfeedback.Text = "";
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(txt_keytimespanHour.Text))
                    {
                        txt_keytimespanHour.Text = "0";
                    }
                    if (string.IsNullOrWhiteSpace(txt_keytimespanMinute.Text))
                    {
                        txt_keytimespanMinute.Text = "0";
                    }
                    if (string.IsNullOrWhiteSpace(txt_keytimespanSecond.Text))
                    {
                        txt_keytimespanSecond.Text = "0";
                    }
                    // The TimeSpan(hours, minutes, seconds) constructor carries overflow upward,
                    // so 26 hours becomes 1.02:00:00, which mirrors how ConfigKeyChosen folds days
                    // into the hour box.
                    TimeSpan timespanValue = new TimeSpan(Convert.ToInt32(txt_keytimespanHour.Text), Convert.ToInt32(txt_keytimespanMinute.Text), Convert.ToInt32(txt_keytimespanSecond.Text));
                    newPrefItem.PrefValue = timespanValue;
                    break;
                default:
                    // A value of any other type, including null, cannot be edited here, and
                    // nothing is committed.
                    lbl_feedback.Text = "Preference key format not recognized";
                    lbl_defaultfeedback.Text = "";
                    return;
            }
            stpc.CommitKey(newPrefItem);
            lbl_feedback.Text = "The preference value was updated.";
            lbl_defaultfeedback.Text = "";
            // Rebinds with the current filter, which also refreshes the cached preferences so the
            // committed value shows.
            LoadPrefs(txt_filter.Text);
        }
        /// <summary>
        /// Reads two keys from a freshly constructed FlowPreferences and copies them into
        /// application state. Lock and UnLock bracket both writes, so other requests never see one
        /// key updated without the other.
        /// </summary>
        private void FlowPrefRefresh()
        {
            FlowPreferences prefs = new FlowPreferences(true);
            bool isHttpsRedirectEnabled = prefs.PreferenceKeyBool("HttpsRedirectEnabled");
            int hstsMaxAge = prefs.PreferenceKeyInt("HstsMaxAge");
            HttpContext.Current.Application.Lock();
            HttpContext.Current.Application["isHttpsRedirectEnabled"] = isHttpsRedirectEnabled;
            HttpContext.Current.Application["HstsMaxAge"] = hstsMaxAge;
            HttpContext.Current.Application.UnLock();
        }
        /// <summary>
        /// Strings of 16 characters or fewer come back unchanged. A 20-character string becomes its
        /// first 16 characters followed by "...", 19 characters in all.
        /// </summary>
        public string TruncateCopy(string copyIn)
        {
            if (copyIn.Length <= 16)
                return copyIn;
            else
                return copyIn.Substring(0, 16) + "...";
        }
        protected void ConfigKeyChosen(object sender, EventArgs e)
        {
            // The selected key is looked up by name the same way as in the two commit handlers.
            PreferencesItem currentKey = stpc.PreferenceKeyList.Where(v => v.Name == lst_prefs.SelectedValue).SingleOrDefault();
            if (currentKey != null)
            {
                div_configChange.Visible = true;
                lbl_keyname.Text = currentKey.Name;
                lbl_keyusername.Text = currentKey.UserName;
                // The default is shown as text, and a null default shows as an empty label.
                lbl_default.Text = Convert.ToString(currentKey.DefaultPrefValue ?? "");
                lbl_description.Text = currentKey.Description;
                lbl_feedback.Text = "";
                lbl_defaultfeedback.Text = "";

                // Each type makes exactly one editor visible and hides the rest, so
                // UpdateToNewValue later reads the input that belongs to the same type name.
                switch (GetValueTypeName(currentKey.PrefValue))
                {
                    case "String":
                        txt_keystring.Visible = true;
                        txt_keystring.Text = currentKey.PrefValue.ToString();
                        txt_keynumericstring.Visible = false;
                        drp_keyboolean.Visible = false;
                        div_timespan.Visible = false;
                        break;
                    case "Int32":
                        txt_keynumericstring.Visible = true;
                        txt_keynumericstring.Text = currentKey.PrefValue.ToString();
                        txt_keystring.Visible = false;
                        drp_keyboolean.Visible = false;
                        div_timespan.Visible = false;
                        break;
                    case "Boolean":
                        drp_keyboolean.Visible = true;
                        // Index 0 is chosen for true and index 1 for false, so the drop-down must
                        // list its true item first.
                        drp_keyboolean.SelectedIndex = (Convert.ToBoolean(currentKey.PrefValue) ? 0 : 1);
                        txt_keystring.Visible = false;
                        txt_keynumericstring.Visible = false;
                        div_timespan.Visible = false;
                        break;
                    case "TimeSpan":
                        TimeSpan timespanValue = (TimeSpan)currentKey.PrefValue;
                        div_timespan.Visible = true;
                        // Whole days are folded into the hour box, so 1 day, 2 hours and 5 minutes
                        // shows 26, 5 and 0. Milliseconds are not shown, and they are lost when
                        // UpdateToNewValue saves the value back.
                        txt_keytimespanHour.Value = (timespanValue.Days*24) + timespanValue.Hours;
                        txt_keytimespanMinute.Value = timespanValue.Minutes;
                        txt_keytimespanSecond.Value = timespanValue.Seconds;
                        txt_keystring.Visible = false;
                        txt_keynumericstring.Visible = false;
                        drp_keyboolean.Visible = false;
                        break;
                    default:
                        // For an unrecognised type the editors keep whatever visibility they had
                        // from the previous selection.
                        lbl_feedback.Text = "Preference value format not recognized";
                        break;
                }
            }
        }       
    }
}
