<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.Tags.TagViewer" %>
<asp:Repeater ID="repeatItems" runat="server" OnItemDataBound="repeatItems_ItemDataBound">
    <ItemTemplate>
        <div class="tagViewer"><b><%# HttpUtility.HtmlEncode(Eval("Key")) %></b>: <asp:Label ID="lblValue" runat="server" /><asp:CheckBox ID="chkValue" runat="server" Enabled="false" /></div>
    </ItemTemplate>
</asp:Repeater>
<span id="editTags" runat="server" class="editTags" style="cursor:pointer;text-decoration:underline">edit dynamic fields</span>
