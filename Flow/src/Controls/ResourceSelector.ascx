<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.ResourceSelector" %>
<h3 id="hdrList" runat="server" visible="false"><asp:Literal ID="lblList" runat="server" /></h3>
<div class="resourceOptions">
    <asp:CheckBox ID="chkShowThumbs" runat="server" Text="Show thumbnails" AutoPostBack="true" OnCheckedChanged="chkShowThumbs_Changed" />
    <asp:CheckBox ID="chkShowPreview" runat="server" Text="Show preview" AutoPostBack="true" OnCheckedChanged="chkShowPreview_Changed" OnPreRender="chkShowPreview_PreRender" />
</div>
<asp:SqlDataSource ID="dataResources" runat="server" ConnectionString="<%$ ConnectionStrings:FlowConnection %>" ProviderName="MySql.Data.MySqlClient" />
<telerik:RadListBox ID="listResources" runat="server" DataSourceID="dataResources" DataTextField="scene" DataValueField="ID"
    AutoPostBack="true" Height="300px" OnItemDataBound="resourceList_ItemDataBound" OnSelectedIndexChanged="list_OnSelectedIndexChanged">
    <ItemTemplate>
        <asp:Panel ID="panelItem" runat="server">
            <asp:Image ID="img_bugs" runat="server" Height="40px" ImageUrl='<%# ProcessThumb(Eval("thumbnail")) is byte[] ? "data:image/png;base64," + Convert.ToBase64String((byte[])ProcessThumb(Eval("thumbnail"))) : "" %>' />
            <%# HttpUtility.HtmlEncode(Eval("scene")) %>
            <asp:Label ID="lblCountdown" runat="server" Visible="false" Text="(countdown)" CssClass="countdown" />
        </asp:Panel>
    </ItemTemplate>
</telerik:RadListBox>
<asp:Panel ID="panelThumb" runat="server" Visible="false" CssClass="resourcePreview">
    <asp:Image ID="imgThumb" runat="server" AlternateText="preview" />
</asp:Panel>
<telerik:RadScriptBlock ID="ScriptBlock1" runat="server">
    <script type="text/javascript">
        var listMan = {
            ScrollToSelected: function () {
                var s = document.querySelector('#<%= listResources.ClientID %> .rlbSelected');
                if (s) s.scrollIntoView(false);
            }
        };
    </script>
</telerik:RadScriptBlock>
