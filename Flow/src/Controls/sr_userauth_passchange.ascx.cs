using System;
using System.Web.UI.WebControls;
using Flow.Common;
using Flow.Data;

namespace Flow.Controls
{
    /// <summary>
    /// Change-my-password form: the current password is checked as at sign-in, and the new one
    /// is saved through FlowUserDAO.Save, which hashes it.
    /// </summary>
    public class sr_userauth_passchange : System.Web.UI.UserControl
    {
        protected TextBox txt_currentPassword;
        protected TextBox txt_newPassword;
        protected TextBox txt_confirmPassword;
        protected Button btn_changePassword;
        protected Label lbl_feedback;

        protected void btn_changePassword_Click(object sender, EventArgs e)
        {
            lbl_feedback.Text = ChangePassword(txt_currentPassword.Text, txt_newPassword.Text, txt_confirmPassword.Text);
        }

        /// <summary>
        /// Changes the signed-in user's password and returns the message for the feedback label.
        /// </summary>
        public string ChangePassword(string currentPassword, string newPassword, string confirmPassword)
        {
            if (string.IsNullOrEmpty(newPassword) || newPassword != confirmPassword)
                return "the new password and its confirmation do not match";
            if (!UserAuthenticationHelper.ValidLoginCredentials(FlowUser.CurrentLogin, currentPassword))
                return "the current password is incorrect";

            FlowUserDAO dao = new FlowUserDAO();
            FlowUser user = dao.GetUser((int)FlowUser.CurrentUserId);
            user.Password = newPassword;
            user.Password2 = confirmPassword;
            dao.Save(user);
            return "your password has been changed";
        }
    }
}
