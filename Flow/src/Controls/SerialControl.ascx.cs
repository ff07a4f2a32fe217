/*
 * Shows the decoded status of the stored serial number and lets the user replace or remove it.
 * Each load reads the Serial preference and fills the status labels through FillOutStatus. Both
 * buttons write the preference, refill the labels, raise SerialChanged for the hosting page and
 * add an audit entry, in that order. A new serial is saved only when it decodes as valid and
 * reports product B; otherwise only a feedback message is set.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using Flow.Common;
using Flow.FlowCode;
using Telerik.Web.UI;

namespace Flow.Controls
{
    public partial class SerialControl : System.Web.UI.UserControl
    {
        #region Event Firer

        /// <summary>
        /// Handlers receive the serial just stored, which is empty after a removal.
        /// </summary>
        public delegate void SerialChangedEventHandler(object sender, SerialChangedEventArgs e);

        public class SerialChangedEventArgs
        {
            private string _serial = "";

            public SerialChangedEventArgs(string newSerial)
            {
                _serial = newSerial;
            }

            public string Serial
            {
                get { return _serial; }
                set { _serial = value; }
            }
        }

        public event SerialChangedEventHandler SerialChanged;

        protected virtual void OnSerialChanged(SerialChangedEventArgs e)
        {
            if (SerialChanged != null)
                SerialChanged(this, e);
        }
        #endregion

        /// <summary>
        /// Runs on every request, postbacks included, before the button handlers, which then refill
        /// the labels after changing the serial.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            FlowPreferences flowPrefs = new FlowPreferences();
            FillOutStatus(flowPrefs.PreferenceKeyString("Serial"));
        }

        private void FillOutStatus(string serialIn)
        {
            SerialDecode serialStatus = new SerialDecode(serialIn);
            // The detail labels start as prompts, so an invalid serial leaves them showing the
            // prompt.
            lbl_serial.Text = (serialIn != "") ? serialIn : "Serial not defined";
            lbl_serialStatus.Text = serialStatus.IsValid ? "Valid" : "Not Valid";
            lbl_serialStatus.CssClass = serialStatus.IsValid ? "serialValid" : "serialInvalid";
            lbl_expiry.Text = "Set Serial Number To Begin";
            lbl_option.Text = "Set Serial Number To Begin";
            lbl_features.Text = "Set Serial Number To Begin";
            lbl_channels.Text = "Set Serial Number To Begin";
            if (serialStatus.IsValid)
            {
                // A valid serial for another product shows its product name but is reported as not
                // valid, and the detail labels keep their prompts.
                if (serialStatus.Product == SerialEnum.Product.B)
                {
                    // Checked in order: already expired, then the no-expiry year, then otherwise
                    // the long date.
                    if (serialStatus.SerialExpiry < DateTime.Now)
                    {
                        lbl_expiry.Text = "<span style=\"color:#e20032;\">Serial Number Expired</span>";
                    }
                    else if (serialStatus.SerialExpiry.Year == 2099)
                    {
                        lbl_expiry.Text = "No Expiry";
                    }
                    else
                    {
                        lbl_expiry.Text = serialStatus.SerialExpiry.ToLongDateString();
                    }
                    lbl_option.Text = serialStatus.GetProductName;
                    string featureList = "";
                    foreach (SerialEnum.TalmeviaFeatures flags in serialStatus.GetFeatures)
                    {
                        // Each feature name is spaced and title-cased, and its spaces become
                        // non-breaking spaces so the name stays on one line; ", " follows each
                        // name.
                        featureList = featureList + flags.ToString().ToSpacedTitleCase().Replace(" ", "&nbsp;") + ", ";
                    }
                    // The final ", " is removed; an empty feature list stays empty.
                    lbl_features.Text = featureList.Length >= 2 ? featureList.Substring(0, featureList.Length - 2) : featureList;
                    lbl_channels.Text = String.Format("{0} used of {1} available.", ChannelDAO.ChannelsUsed, ChannelDAO.ChannelLimitDisplay);
                }
                else
                {
                    lbl_option.Text = serialStatus.GetProductName;
                    lbl_serialStatus.Text = "Not Valid - wrong product type.";
                }
            }
        }

        protected void btn_revokeSerial_Click(object sender, EventArgs e)
        {
            FlowPreferences flowPrefs = new FlowPreferences();
            // After the preference is cleared, an empty string is decoded, so the labels, the
            // event and the audit entry all use the decoder's Serial value.
            flowPrefs.UpdatePreferenceKey("Serial", string.Empty);
            SerialDecode serialStatus = new SerialDecode(string.Empty);
            FillOutStatus(serialStatus.Serial);
            lbl_feedback.Text = "Serial number removed.";
            OnSerialChanged(new SerialChangedEventArgs(serialStatus.Serial));
            AuditThis(serialStatus.Serial);
        }

        protected void btn_newSerial_Click(object sender, EventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(txt_serial.Text))
            {
                // Surrounding whitespace is trimmed before decoding, so the trimmed form is what
                // gets stored.
                SerialDecode serialStatus = new SerialDecode(txt_serial.Text.Trim());
                bool productCheck = (serialStatus.Product == SerialEnum.Product.B);
                if (serialStatus.IsValid && productCheck)
                {
                    FlowPreferences flowPrefs = new FlowPreferences();
                    flowPrefs.UpdatePreferenceKey("Serial", serialStatus.Serial);
                    FillOutStatus(serialStatus.Serial);
                    lbl_feedback.Text = "Serial number updated.";
                    OnSerialChanged(new SerialChangedEventArgs(serialStatus.Serial));
                    AuditThis(serialStatus.Serial);
                }
                else
                {
                    // The wrong-product suffix is added only when the serial decodes as valid but
                    // for another product.
                    lbl_feedback.Text = string.Format("not a valid serial number{0}. please contact sales@vendor.example", ((serialStatus.IsValid && !productCheck)?" - wrong product":""));
                }
            }
            else
            {
                lbl_feedback.Text = "please enter a serial number and try again.";
            }
        }
        
        public void AuditThis(String serialNumIn)
        {
            // An empty serial is logged as a removal. Otherwise the wording depends on whether the
            // session holds a uID: without one, the change is credited to an external
            // configuration module user.
            if (String.IsNullOrEmpty(serialNumIn))
            {
                AuditHelper.AddEntry(AuditHelper.AuditClass.System, AuditHelper.AuditType.UPD, String.Concat("has <b>removed the system serial number</b>"));
            }
            else if (HttpContext.Current.Session["uID"] != null)
            {
                AuditHelper.AddEntry(AuditHelper.AuditClass.System, AuditHelper.AuditType.UPD, String.Concat("has updated the <b>system serial number</b> to <b>", serialNumIn, "</b>"));
            }
            else
            {
                AuditHelper.AddEntry(AuditHelper.AuditClass.System, AuditHelper.AuditType.UPD, String.Concat("An external configuration module user has updated the <b>system serial number</b> to <b>", serialNumIn, "</b>"));
            }
        }
    }
}
