<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.Tags.TagViewer" %>
<asp:Repeater ID="repeatItems" runat="server" OnItemDataBound="repeatItems_ItemDataBound">
    <HeaderTemplate><table class="tagViewer"></HeaderTemplate>
    <ItemTemplate>
        <tr>
            <th><%# HttpUtility.HtmlEncode(Eval("Key")) %></th>
            <td><asp:Label ID="lblValue" runat="server" /><asp:CheckBox ID="chkValue" runat="server" Enabled="false" /></td>
        </tr>
    </ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<a id="editTags" runat="server" href="#" class="editTags">edit dynamic fields</a>
