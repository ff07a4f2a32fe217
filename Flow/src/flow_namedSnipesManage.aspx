<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.NamedSnipesManage" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server">
        <asp:Image ID="Image2" runat="server" ImageUrl="~/images/loading.gif" AlternateText="Loading..." />
    </telerik:RadAjaxLoadingPanel>
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <asp:ObjectDataSource ID="ClientDataSource" runat="server" TypeName="Flow.FlowCode.ClientDAO" SelectMethod="GetClients">
        <SelectParameters><asp:Parameter Name="includeInactive" Type="Boolean" DefaultValue="true" /></SelectParameters>
    </asp:ObjectDataSource>
    <h3>Named snipes <asp:Literal ID="lblSnipeCnt" runat="server" /></h3>
    <telerik:RadGrid ID="RadGrid1" runat="server" AllowSorting="true" AllowFilteringByColumn="true" AllowMultiRowSelection="true"
        OnNeedDataSource="RadGrid1_NeedDataSource" OnPreRender="RadGrid1_PreRender" OnItemCreated="RadGrid1_ItemCreated"
        OnItemDataBound="RadGrid1_ItemDataBound" OnItemCommand="RadGrid1_ItemCommand" OnSortCommand="RadGrid1_SortCommand">
        <MasterTableView DataKeyNames="Id,ChannelId" CommandItemDisplay="Top">
            <CommandItemTemplate>
                <telerik:RadButton ID="btnShowChannels" runat="server" ToggleType="CheckBox" Text="Show channels" OnClick="btnShowChannels_Clicked" />
                <asp:Button ID="btnExpandAll" runat="server" Text="Expand all" CausesValidation="false" />
                <asp:Button ID="btnCollapseAll" runat="server" Text="Collapse all" CausesValidation="false" />
                <asp:Button ID="btnDeleteSelected" runat="server" Text="Delete selected" CommandName="Delete-Selected" CausesValidation="false"
                    OnClientClick="return confirm('Delete the selected named snipes?');" />
                <asp:Button ID="btnClearFilters" runat="server" Text="Clear all filters" CommandName="Clear-All-Filters" CausesValidation="false" />
            </CommandItemTemplate>
            <Columns>
                <telerik:GridClientSelectColumn UniqueName="SelectColumn" />
                <telerik:GridBoundColumn UniqueName="Name" DataField="Name" HeaderText="Name" />
                <telerik:GridBoundColumn UniqueName="Description" DataField="Description" HeaderText="Description" />
                <telerik:GridDateTimeColumn UniqueName="Start" DataField="Start" HeaderText="Start" DataFormatString="{0:d}" />
                <telerik:GridDateTimeColumn UniqueName="Expiry" DataField="Expiry" HeaderText="Expiry" DataFormatString="{0:d}" />
                <telerik:GridBoundColumn UniqueName="ClientName" DataField="ClientName" HeaderText="Client">
                    <FilterTemplate>
                        <telerik:RadComboBox ID="ClientFilterList" runat="server" DataSourceID="ClientDataSource" DataTextField="Name" DataValueField="Name" />
                    </FilterTemplate>
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn UniqueName="ChannelName" DataField="ChannelName" HeaderText="Channel">
                    <FilterTemplate>
                        <telerik:RadComboBox ID="listFilterChannel" runat="server" CheckBoxes="true" AutoPostBack="true" DataTextField="Name" DataValueField="Id"
                            OnInit="listChannelFilter_Init" OnSelectedIndexChanged="listFilterChannels_SelectedIndexChanged" />
                    </FilterTemplate>
                </telerik:GridBoundColumn>
                <telerik:GridTemplateColumn UniqueName="Extras" HeaderText="Tags">
                    <ItemTemplate>
                        <asp:Literal ID="lblTagTime" runat="server" Text="Tag time " />
                        <div id="divTags" runat="server">Dynamic fields: <%# Eval("DynamicTagCount") %></div>
                        <div id="tipChannel" runat="server">Channels: <asp:BulletedList ID="bulletListChannels" runat="server" /></div>
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
    <telerik:RadScriptBlock ID="ScriptBlock1" runat="server" />
</asp:Content>
