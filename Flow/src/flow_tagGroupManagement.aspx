<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_tagGroupManagement" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
    <asp:Panel ID="panelGrids" runat="server" DefaultButton="btnDefault">
        <asp:Button ID="btnDefault" runat="server" style="display:none" OnClientClick="return false;" />
        <h3>Dynamic field groups</h3>
        <telerik:RadGrid ID="RadGridGroups" runat="server" AllowSorting="true" AllowFilteringByColumn="true" OnInit="RadGrid_Init"
            OnNeedDataSource="RadGridGroups_NeedDataSource" OnItemDataBound="RadGridGroups_ItemDataBound" OnItemCommand="RadGridGroups_ItemCommand"
            OnInsertCommand="RadGridGroups_InsertCommand" OnUpdateCommand="RadGridGroups_UpdateCommand" OnPreRender="RadGridGroups_PreRender">
            <MasterTableView DataKeyNames="Id,Name" CommandItemDisplay="Top">
                <CommandItemTemplate>
                    <asp:Button ID="btnAdd" runat="server" Text="Add group" CommandName="InitInsert" CausesValidation="false" />
                </CommandItemTemplate>
                <Columns>
                    <telerik:GridTemplateColumn UniqueName="Name" DataField="Name" HeaderText="Group">
                        <ItemTemplate><%# Eval("Name") %></ItemTemplate>
                        <EditItemTemplate><asp:TextBox ID="txtName" runat="server" Text='<%# Bind("Name") %>' /></EditItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn DataField="Code" HeaderText="Code" />
                    <telerik:GridDropDownColumn DataField="Module" HeaderText="Module" DataSourceID="ModuleDataSource" ListTextField="text" ListValueField="value" />
                    <telerik:GridBoundColumn DataField="Topic" HeaderText="Topic" />
                    <telerik:GridEditCommandColumn UniqueName="EditColumn" />
                    <telerik:GridButtonColumn UniqueName="DeleteColumn" CommandName="Delete" Text="Delete" ConfirmText="Remove this group and its fields?" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <h3>Fields of the group</h3>
        <telerik:RadGrid ID="RadGrid1" runat="server" AllowSorting="true" AllowFilteringByColumn="true" OnInit="RadGrid_Init"
            OnPreRender="RadGrid1_PreRender" OnNeedDataSource="RadGrid1_NeedDataSource" OnItemDataBound="RadGrid1_ItemDataBound"
            OnItemCommand="RadGrid1_ItemCommand" OnInsertCommand="RadGrid1_InsertCommand" OnUpdateCommand="RadGrid1_UpdateCommand" OnDeleteCommand="RadGrid1_DeleteCommand">
            <MasterTableView DataKeyNames="Id" CommandItemDisplay="Top">
                <CommandItemTemplate>
                    Group: <telerik:RadComboBox ID="listGroup" runat="server" AllowCustomText="true" AutoPostBack="true" DataTextField="listName" DataValueField="listId"
                        EmptyMessage="type a new group name" OnSelectedIndexChanged="listGroup_SelectionChanged" OnItemDataBound="listGroup_ItemDataBound" />
                    <asp:Button ID="btnAdd" runat="server" Text="Add field" CommandName="InitInsert" CausesValidation="false" />
                    <asp:Button ID="btnClearAll" runat="server" Text="Remove all fields" CommandName="ClearAll" CausesValidation="false"
                        OnClientClick="return confirm('Remove every field of this group?');" />
                    <asp:Button ID="btnDeleteGroup" runat="server" Text="Remove group" CommandName="DeleteGroup" CausesValidation="false"
                        OnClientClick="return confirm('Remove this group and its fields?');" />
                </CommandItemTemplate>
                <Columns>
                    <telerik:GridBoundColumn UniqueName="Name" DataField="Name" HeaderText="Display name" />
                    <telerik:GridDropDownColumn UniqueName="DataType" DataField="DataType" HeaderText="Type" DataSourceID="DataTypeDataSource" ListTextField="text" ListValueField="value" />
                    <telerik:GridBoundColumn UniqueName="Key" DataField="Key" HeaderText="Automation name" />
                    <telerik:GridEditCommandColumn UniqueName="EditColumn" />
                    <telerik:GridButtonColumn UniqueName="DeleteColumn" CommandName="Delete" Text="Delete" ConfirmText="Remove this field?" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
    </asp:Panel>
    <asp:ObjectDataSource ID="ModuleDataSource" runat="server" TypeName="Flow.FlowCode.Tag.TagGroupDAO" SelectMethod="GetModuleList">
        <SelectParameters><asp:Parameter Name="includeBlank" Type="Boolean" DefaultValue="true" /></SelectParameters>
    </asp:ObjectDataSource>
    <asp:ObjectDataSource ID="DataTypeDataSource" runat="server" TypeName="Flow.FlowCode.Tag.TagDAO" SelectMethod="GetDataTypeList" />
    <telerik:RadScriptBlock ID="RadScriptBlock1" runat="server" />
</asp:Content>
