<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.UtilityStatus.Summary" %>
<table id="uteSumTable" runat="server" class="uteSummary">
    <tr>
        <td><asp:Image ID="imgGood" runat="server" ImageUrl="~/images/icons/green_light.png" AlternateText="running" /></td>
        <td><asp:Label ID="lblGood" runat="server" /></td>
        <td><asp:Image ID="imgError" runat="server" ImageUrl="~/images/icons/red_light.png" AlternateText="in error" /></td>
        <td><asp:Label ID="lblError" runat="server" /></td>
    </tr>
</table>
<telerik:RadToolTipManager ID="RadToolTipStatus" runat="server" OnAjaxUpdate="ToolTipStatus_AjaxUpdate" />
