<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.UtilityStatus.Details" %>
<asp:Panel ID="panelUtilityDetails" runat="server" CssClass="uteDetails">
    <asp:Image ID="imgStatus" runat="server" />
    <asp:Label ID="lblName" runat="server" CssClass="uteName" />
    <asp:Label ID="lblDsc" runat="server" />
    <asp:Button ID="btnClose" runat="server" Text="close" OnClientClick="return false;" />
    <asp:Repeater ID="repeatItems" runat="server" OnItemDataBound="repeatItems_ItemDataBound">
        <ItemTemplate>
            <asp:Panel ID="panelDiv" runat="server">
                <b><%# Eval("UtilityName") %></b> <%# Eval("Module") %> <%# Eval("Version") %>
                <%# Eval("Status") %> <%# Eval("StatusTime") %> <%# Eval("StatusDetail") %>
                <%# Eval("SystemName") %> <%# Eval("SystemIP") %>
                next <asp:Label ID="lblNextTime" runat="server" Text='<%# Eval("NextRunTime") %>' />
                last <asp:Label ID="lblLastTime" runat="server" />
                <asp:LinkButton ID="btnDelete" runat="server" Text="delete" OnCommand="btnDelete_Command"
                    CommandArgument='<%# Eval("ID") %>' CommandName='<%# Eval("UtilityName") %>' />
            </asp:Panel>
        </ItemTemplate>
    </asp:Repeater>
</asp:Panel>
