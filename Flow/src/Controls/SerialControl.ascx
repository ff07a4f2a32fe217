<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.SerialControl" %>
<telerik:RadWindowManager ID="rad_windowManager" runat="server" />
<telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
<telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
<div id="div_status" runat="server" class="serialStatus">
    <table>
        <tr><th>Serial</th><td><asp:Label ID="lbl_serial" runat="server" /></td></tr>
        <tr><th>Status</th><td><asp:Label ID="lbl_serialStatus" runat="server" /></td></tr>
        <tr><th>Expiry</th><td><asp:Label ID="lbl_expiry" runat="server" /></td></tr>
        <tr><th>Product</th><td><asp:Label ID="lbl_option" runat="server" /></td></tr>
        <tr><th>Features</th><td><asp:Label ID="lbl_features" runat="server" /></td></tr>
        <tr><th>Channels</th><td><asp:Label ID="lbl_channels" runat="server" /></td></tr>
    </table>
    <telerik:RadButton ID="btn_revokeSerial" runat="server" Text="Remove Serial" OnClick="btn_revokeSerial_Click" CausesValidation="false" />
    <telerik:RadButton ID="btn_registerNewSerial" runat="server" Text="Enter New Serial"/>
</div>
<fieldset class="serialEntry">
    <legend>Serial Number</legend>
    <asp:TextBox ID="txt_serial" runat="server" Columns="60" />
    <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="txt_serial"
        ValidationExpression="^[\w\-\s]+$" ErrorMessage="letters, digits and dashes only" Display="Dynamic" />
    <telerik:RadButton ID="btn_newSerial" runat="server" Text="Set Serial" OnClick="btn_newSerial_Click" />
    <asp:Label ID="lbl_feedback" runat="server" CssClass="flow_feedback" />
</fieldset>
