<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.default_home" %>
<%@ Register Src="~/Controls/WarnWhenCapsLockIsOn.ascx" TagPrefix="flow" TagName="WarnWhenCapsLockIsOn" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <asp:Panel ID="panelLogin" runat="server" DefaultButton="btnLogin" CssClass="flow_login">
        <asp:Image ID="img_whitebrand" runat="server" AlternateText="Flow" />
        <fieldset>
            <legend>Sign In</legend>
            <asp:Label runat="server" AssociatedControlID="txt_username" Text="login" />
            <asp:TextBox ID="txt_username" runat="server" />
            <asp:RequiredFieldValidator ID="vld_username" runat="server" ControlToValidate="txt_username" ErrorMessage="enter your login" Display="Dynamic" />
            <asp:Label runat="server" AssociatedControlID="txt_password" Text="password" />
            <asp:TextBox ID="txt_password" runat="server" TextMode="Password" />
            <asp:RequiredFieldValidator ID="vld_password" runat="server" ControlToValidate="txt_password" ErrorMessage="enter your password" Display="Dynamic" />
            <flow:WarnWhenCapsLockIsOn ID="WarnOnYourName" runat="server" />
            <telerik:RadButton ID="btnLogin" runat="server" Text="Sign In" OnClick="BtnLoginNowClick" />
        </fieldset>
        <asp:Label ID="lbl_feedback" runat="server" CssClass="flow_feedback" />
        <asp:HiddenField ID="hdnLogOut" runat="server" />
    </asp:Panel>
</asp:Content>
