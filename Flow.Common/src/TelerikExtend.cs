using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace Flow.Common
{

    // Allows us to remove support for the keyboard up,down events on a Telerik control. Works
    // for now. Drawback is on textbox mouse scroll its impaired. The textbox changes continually.
    //MAKE SURE YOU DO THIS AT THE STAGE THAT THE CONTROL IS CREATED IN CODE! called before tenerik updates the code
    //a second time the method fails if base class.
    public static class TelerikExtend
    {
        // Disable tab stops on spin up/down of telerik text boxes, necessary if they are to be in Tab order.
        public static void DisableUpDownSpinTabStops(ControlCollection c)
        {
            foreach (Control cc in c)
            {
                if (cc is RadNumericTextBox)
                {
                    (cc as RadNumericTextBox).ButtonDownContainer.Attributes["tabindex"] = "-1";
                    (cc as RadNumericTextBox).ButtonUpContainer.Attributes["tabindex"] = "-1";
                }
                else if (cc.Controls.Count > 0)
                {
                    DisableUpDownSpinTabStops(cc.Controls);
                }
            }
        }

        // Clear Sat button on client side script
        public static string ClearSatCheckBoxScript(string recurrenceEditorClientId)
        {
            return string.Format("$telerik.$('input[id={0}_WeeklyWeekDaySaturday]').attr('checked', false);",
                                 recurrenceEditorClientId);
        }

        public static bool IsSaturdayChecked(this RadSchedulerRecurrenceEditor recurEditor)
        {
            if (recurEditor == null)
            {
                return false;
            }

            CheckBox satCheckBox = (CheckBox)recurEditor.FindControl("WeeklyWeekDaySaturday");

            if (satCheckBox == null) return false;
            if (satCheckBox.Checked) return true;

            return false;
        }

        public static bool IsRecurrenceRuleComplete(RadSchedulerRecurrenceEditor recurEditor, ref string errorMessage)
        {
            if (recurEditor == null)
            {
                return true;
            }

            CheckBox recurrentCheckBox = (CheckBox)recurEditor.FindControl("RecurrentAppointment");

            if (recurrentCheckBox != null && recurrentCheckBox.Checked &&
                (recurEditor.RecurrenceRule == null))
            {
                errorMessage =
                    "You selected recurrence but did not complete all the required options. Please review.";
                return false;
            }

            return true;
        }
    }
}
