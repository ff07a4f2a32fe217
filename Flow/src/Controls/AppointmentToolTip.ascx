<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.AppointmentToolTip" %>
<%@ Register Src="~/Controls/Tags/TagViewer.ascx" TagPrefix="flow" TagName="TagViewer" %>
<div class="appointmentToolTip">
    <asp:Label ID="lblTitle" runat="server" CssClass="title" /><br />
    <asp:Label ID="lblTime" runat="server" />
    <asp:Repeater ID="repeatItems" runat="server" OnItemDataBound="RepeatItems_ItemDataBound">
        <ItemTemplate><div><b><asp:Label ID="lblName" runat="server" /></b>: <asp:Label ID="lblValue" runat="server" /></div></ItemTemplate>
    </asp:Repeater>
    <asp:Panel ID="dynamicFields" runat="server">
        <flow:TagViewer ID="tagsView" runat="server" />
    </asp:Panel>
    <asp:Label ID="lblModifier" runat="server" CssClass="modifier" />
</div>
