<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_clientManagement" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server">
        <asp:Image ID="Image1" runat="server" ImageUrl="~/images/loading.gif" AlternateText="Loading..." />
    </telerik:RadAjaxLoadingPanel>
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadButton ID="btnIncludeInactive" runat="server" ToggleType="CheckBox" Text="Include inactive clients" />
    <telerik:RadGrid ID="RadGrid1" runat="server" DataSourceID="ClientDataSource" AllowSorting="true"
        AllowAutomaticInserts="true" AllowAutomaticUpdates="true"
        OnItemCommand="RadGrid1_ItemCommand" OnItemDataBound="RadGrid1_ItemDataBound" OnItemUpdated="RadGrid1_ItemUpdated"
        OnItemInserted="RadGrid1_ItemInserted" OnPdfExporting="RadGrid1_GridPDFExporting" OnItemCreated="RadGridReport_ItemCreated">
        <ExportSettings FileName="ClientList" IgnorePaging="true" />
        <MasterTableView DataKeyNames="Id,Active" CommandItemDisplay="Top">
            <CommandItemTemplate>
                <asp:Label ID="lbl_reportName" runat="server" />
                <asp:Button ID="btnAddNewClient" runat="server" Text="Add client" CommandName="InitInsert" CausesValidation="false" />
                <asp:Button ID="ExportToPdfButton" runat="server" Text="PDF" CommandName="ExportToPdf" CausesValidation="false" />
                <asp:Button ID="ExportToExcelButton" runat="server" Text="Excel" CommandName="ExportToExcel" CausesValidation="false" />
                <asp:Button ID="ExportToWordButton" runat="server" Text="Word" CommandName="ExportToWord" CausesValidation="false" />
            </CommandItemTemplate>
            <Columns>
                <telerik:GridButtonColumn UniqueName="ActiveColumn" ButtonType="ImageButton" CommandName="ClientDeActivate" />
                <telerik:GridBoundColumn DataField="Name" HeaderText="Client" />
                <telerik:GridTemplateColumn DataField="Code" HeaderText="Code">
                    <ItemTemplate><%# Eval("Code") %></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="txtCode" runat="server" Text='<%# Bind("Code") %>' /></EditItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridTemplateColumn HeaderText="Active" ReadOnly="true">
                    <ItemTemplate><%# ShowActiveInd(Eval("Active")) %></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridEditCommandColumn UniqueName="EditColumn" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
    <asp:ObjectDataSource ID="ClientDataSource" runat="server" TypeName="Flow.FlowCode.ClientDAO" DataObjectTypeName="Flow.FlowCode.Client"
        SelectMethod="GetClients" InsertMethod="SaveClient" UpdateMethod="SaveClient">
        <SelectParameters><asp:ControlParameter Name="includeInactive" Type="Boolean" ControlID="btnIncludeInactive" PropertyName="Checked" /></SelectParameters>
    </asp:ObjectDataSource>
</asp:Content>
