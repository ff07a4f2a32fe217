<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_userAdd" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server"><asp:Image ID="Image1" runat="server" AlternateText="loading" /></telerik:RadAjaxLoadingPanel>
    <telerik:RadInputManager ID="RadInputManager1" runat="server" />
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
    <telerik:RadWindow ID="SecurityHelpWindow" runat="server" NavigateUrl="~/help/SeucirtyGroups.aspx" Title="Security Groups" Width="600px" Height="400px" />
    <asp:Panel ID="Panel1" runat="server" DefaultButton="btn_newUser">
        <fieldset>
            <legend>Add a User</legend>
            <p>first name<br /><asp:TextBox ID="txt_firstname" runat="server" onkeyup="AutoGenLogin()" />
                <asp:RequiredFieldValidator ID="vld_fname" runat="server" ControlToValidate="txt_firstname" ErrorMessage="required" Display="Dynamic" /></p>
            <p>last name<br /><asp:TextBox ID="txt_lastname" runat="server" onkeyup="AutoGenLogin()" />
                <asp:RequiredFieldValidator ID="vld_lname" runat="server" ControlToValidate="txt_lastname" ErrorMessage="required" Display="Dynamic" /></p>
            <p>email<br /><asp:TextBox ID="txt_email" runat="server" />
                <asp:RequiredFieldValidator ID="vld_EmailRequired" runat="server" ControlToValidate="txt_email" ErrorMessage="required" Display="Dynamic" />
                <asp:RegularExpressionValidator ID="vld_email" runat="server" ControlToValidate="txt_email" ErrorMessage="not an email address" Display="Dynamic"
                    ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></p>
            <p>security group<br /><asp:DropDownList ID="drp_securityLevel" runat="server" />
                <asp:Button ID="btn_helpSecurity" runat="server" Text="?" CausesValidation="false" OnClientClick="return false;" />
                <asp:RequiredFieldValidator ID="vld_userGroup" runat="server" ControlToValidate="drp_securityLevel" ErrorMessage="choose a group" Display="Dynamic" /></p>
            <p id="hubBody" runat="server">hub<br /><asp:DropDownList ID="drp_hub" runat="server" />
                <asp:RequiredFieldValidator ID="vld_hubRequired" runat="server" ControlToValidate="drp_hub" ErrorMessage="choose a hub" Display="Dynamic" /></p>
            <p>login<br /><asp:TextBox ID="txt_login" runat="server" AutoPostBack="true" OnTextChanged="txt_loginChanged" oninput="SetAutoGenLoginOn(false)" />
                <asp:RequiredFieldValidator ID="vld_loginRequired" runat="server" ControlToValidate="txt_login" ErrorMessage="required" Display="Dynamic" />
                <asp:RegularExpressionValidator ID="vld_loginRegEx" runat="server" ControlToValidate="txt_login" ErrorMessage="letters, digits, . _ @ - only" Display="Dynamic"
                    ValidationExpression="[\w.@-]+" />
                <asp:CustomValidator ID="vld_loginUnique" runat="server" ControlToValidate="txt_login" ErrorMessage="this login is already in use" Display="Dynamic"
                    OnServerValidate="vld_loginUnique_Validate" /></p>
            <p>login type<br /><asp:DropDownList ID="listLoginType" runat="server" OnDataBinding="listLoginType_DataBinding" onchange="loginType_Changed(this.value)" /></p>
            <p id="rowLdapGroup" style="display:none">LDAP group<br /><asp:DropDownList ID="listLdapGroup" runat="server" OnDataBinding="listLdapGroup_DataBinding" /></p>
            <div id="rowPassword">
                <p>password<br /><asp:TextBox ID="txt_password" runat="server" TextMode="Password" />
                    <asp:RequiredFieldValidator ID="vld_passwordReq" runat="server" ControlToValidate="txt_password" ErrorMessage="required" Display="Dynamic" /></p>
                <p>confirm password<br /><asp:TextBox ID="txt_pwdConfirm" runat="server" TextMode="Password" />
                    <asp:RequiredFieldValidator ID="vld_pwdConfirmReq" runat="server" ControlToValidate="txt_pwdConfirm" ErrorMessage="required" Display="Dynamic" />
                    <asp:CompareValidator ID="vld_pwdMatch" runat="server" ControlToValidate="txt_pwdConfirm" ControlToCompare="txt_password" ErrorMessage="the passwords do not match" Display="Dynamic" /></p>
            </div>
            <asp:Button ID="btn_newUser" runat="server" Text="Add User" OnClick="btn_newUser_Click" />
            <asp:Label ID="lbl_btnFeedback" runat="server" />
        </fieldset>
    </asp:Panel>
    <asp:Panel ID="upd_addUser" runat="server">
        <fieldset id="fld_userAdded" runat="server" visible="false"><legend>User Added</legend><asp:Label ID="lblUserAdded" runat="server" /></fieldset>
        <fieldset id="fld_userNotAdded" runat="server" visible="false"><legend>User Not Added</legend><asp:Label ID="lbl_error" runat="server" /></fieldset>
    </asp:Panel>
    <telerik:RadScriptBlock ID="ScriptBlock1" runat="server">
        <script type="text/javascript">
            var firstName, lastName, loginBox, autoGenLogin = false;
            var pwd = document.getElementById('<%= txt_password.ClientID %>'), pwd2 = document.getElementById('<%= txt_pwdConfirm.ClientID %>'),
                vldMatch = document.getElementById('<%= vld_pwdMatch.ClientID %>');
            var oWndHelp = { hide: function () { var w = document.getElementById('<%= SecurityHelpWindow.ClientID %>'); if (w && w.hide) w.hide(); } };
            // Builds the login from the names (first initial + last name, lower case) until the login is typed in.
            function AutoGenLogin() {
                if (autoGenLogin && loginBox) loginBox.value = ((firstName.value ? firstName.value.charAt(0) : "") + lastName.value).toLowerCase().replace(/ /g, "");
            }
            function SetAutoGenLoginOn(on, now) {
                if (window.PrepAutoGenLogin) PrepAutoGenLogin();
                autoGenLogin = on;
                if (now) AutoGenLogin();
            }
        </script>
    </telerik:RadScriptBlock>
</asp:Content>
