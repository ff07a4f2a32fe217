<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.sr_userauth_passchange" %>
<fieldset>
    <legend>Change My Password</legend>
    <p>
        <asp:Label runat="server" AssociatedControlID="txt_currentPassword" Text="current password" /><br />
        <asp:TextBox ID="txt_currentPassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="vld_currentPassword" runat="server" ControlToValidate="txt_currentPassword" ErrorMessage="required" ValidationGroup="passChange" />
    </p>
    <p>
        <asp:Label runat="server" AssociatedControlID="txt_newPassword" Text="new password" /><br />
        <asp:TextBox ID="txt_newPassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="vld_newPassword" runat="server" ControlToValidate="txt_newPassword" ErrorMessage="required" ValidationGroup="passChange" />
    </p>
    <p>
        <asp:Label runat="server" AssociatedControlID="txt_confirmPassword" Text="confirm new password" /><br />
        <asp:TextBox ID="txt_confirmPassword" runat="server" TextMode="Password" />
        <asp:CompareValidator ID="vld_passwordMatch" runat="server" ControlToValidate="txt_confirmPassword" ControlToCompare="txt_newPassword" ErrorMessage="the passwords do not match" ValidationGroup="passChange" />
    </p>
    <asp:Button ID="btn_changePassword" runat="server" Text="Change Password" ValidationGroup="passChange" OnClick="btn_changePassword_Click" />
    <asp:Label ID="lbl_feedback" runat="server" />
</fieldset>
