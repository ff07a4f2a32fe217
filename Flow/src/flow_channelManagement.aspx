<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.Flow_ChannelManagement" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server">
        <asp:Image ID="Image1" runat="server" ImageUrl="~/images/loading.gif" AlternateText="Loading..." />
    </telerik:RadAjaxLoadingPanel>
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadGrid ID="RadGrid1" runat="server" DataSourceID="ChannelDataSource" AllowSorting="true"
        AllowAutomaticInserts="true" AllowAutomaticUpdates="true" AllowAutomaticDeletes="true"
        OnItemDataBound="RadGrid1_ItemDataBound" OnItemUpdated="RadGrid1_ItemUpdated"
        OnItemInserted="RadGrid1_ItemInserted" OnItemDeleted="RadGrid1_ItemDeleted">
        <MasterTableView DataKeyNames="Id,Name" CommandItemDisplay="Top">
            <CommandItemSettings AddNewRecordText="Add channel" />
            <Columns>
                <telerik:GridImageColumn UniqueName="OfflineColumn" />
                <telerik:GridCheckBoxColumn UniqueName="Online" DataField="Online" HeaderText="Online" ReadOnly="true" />
                <telerik:GridBoundColumn UniqueName="Name" DataField="Name" HeaderText="Channel" />
                <telerik:GridBoundColumn DataField="IPAddress" HeaderText="IP Address" />
                <telerik:GridBoundColumn DataField="Port" HeaderText="Port" DefaultInsertValue="65101" />
                <telerik:GridBoundColumn DataField="Lower3rdSegmentDelay" HeaderText="Lower 3rd delay" />
                <telerik:GridBoundColumn DataField="TimeAdjustString" HeaderText="Time adjust" ReadOnly="true" />
                <telerik:GridBoundColumn DataField="TimeAdjustHour" Display="false" DefaultInsertValue="0" />
                <telerik:GridBoundColumn DataField="TimeAdjustMinute" Display="false" DefaultInsertValue="0" />
                <telerik:GridTemplateColumn DataField="HubId" HeaderText="Hub">
                    <ItemTemplate><%# Eval("HubName") %></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridEditCommandColumn UniqueName="EditColumn" />
                <telerik:GridButtonColumn UniqueName="DeleteColumn" CommandName="Delete" Text="Delete" ConfirmText="Disable this channel?" />
            </Columns>
            <EditFormSettings EditFormType="Template">
                <FormTemplate>
                    <table>
                        <tr><td>Name:</td><td><asp:TextBox ID="txt_name" runat="server" Text='<%# Bind("Name") %>' /></td></tr>
                        <tr><td>IP Address:</td><td><asp:TextBox ID="txt_ip" runat="server" Text='<%# Bind("IPAddress") %>' /></td></tr>
                        <tr><td>Port:</td><td><telerik:RadNumericTextBox ID="txtPort" runat="server" ShowSpinButtons="true" Text='<%# Bind("Port") %>'><NumberFormat DecimalDigits="0" GroupSeparator="" /></telerik:RadNumericTextBox></td></tr>
                        <tr><td>Lower 3rd delay:</td><td><telerik:RadNumericTextBox ID="txt_delay" runat="server" ShowSpinButtons="true" Text='<%# Bind("Lower3rdSegmentDelay") %>'><NumberFormat DecimalDigits="0" /></telerik:RadNumericTextBox></td></tr>
                        <tr><td>Time adjust (h / min):</td><td><asp:TextBox ID="txt_adjustHour" runat="server" Columns="3" Text='<%# Bind("TimeAdjustHour") %>' /> <asp:TextBox ID="txt_adjustMin" runat="server" Columns="3" Text='<%# Bind("TimeAdjustMinute") %>' /></td></tr>
                        <tr><td>Hub:</td><td>
                            <asp:DropDownList ID="listHubs" runat="server" OnDataBinding="listHubs_DataBinding" SelectedValue='<%# Bind("HubId") %>' />
                            <asp:RequiredFieldValidator ID="vld_hubRequired" runat="server" ControlToValidate="listHubs" ErrorMessage="pick a hub" Display="Dynamic" />
                        </td></tr>
                        <tr><td colspan="2">
                            <asp:Button ID="btnSave" runat="server" Text='<%# Container is Telerik.Web.UI.GridEditFormInsertItem ? "Insert" : "Update" %>'
                                CommandName='<%# Container is Telerik.Web.UI.GridEditFormInsertItem ? "PerformInsert" : "Update" %>' />
                            <asp:Button ID="btnCancel" runat="server" Text="Cancel" CommandName="Cancel" CausesValidation="false" />
                        </td></tr>
                    </table>
                </FormTemplate>
            </EditFormSettings>
        </MasterTableView>
    </telerik:RadGrid>
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
    <asp:ObjectDataSource ID="ChannelDataSource" runat="server" TypeName="Flow.FlowCode.ChannelDAO" DataObjectTypeName="Flow.FlowCode.Channel"
        SelectMethod="GetChannelList" InsertMethod="AddChannel" UpdateMethod="UpdateChannel" DeleteMethod="DisableChannel">
        <SelectParameters><asp:Parameter Name="hubId" Type="Int32" /></SelectParameters>
    </asp:ObjectDataSource>
    <fieldset>
        <legend>Disabled channels</legend>
        <telerik:RadComboBox ID="listDeletedChannels" runat="server" DataSourceID="delChannelSource" DataTextField="Name" DataValueField="Id" />
        <asp:Button ID="btnUndelete" runat="server" Text="Restore" OnClick="btnUndelete_Click" />
        <asp:Button ID="btnPermaDelete" runat="server" Text="Remove permanently" OnClick="btnPermaDelete_Click"
            OnClientClick="return confirm('Permanently remove this channel and its schedule?');" />
    </fieldset>
    <p>Default lower 3rd delay: <asp:Label ID="lbl_DefaultDelayValue" runat="server" /></p>
    <div id="divChannelCounts" runat="server">Enabled channels: <asp:Literal ID="lblEnabledCount" runat="server" /> of <asp:Literal ID="lblMaxCount" runat="server" /></div>
    <asp:ObjectDataSource ID="delChannelSource" runat="server" TypeName="Flow.FlowCode.ChannelDAO" SelectMethod="GetDelChannelList">
        <SelectParameters><asp:Parameter Name="hubId" Type="Int32" /></SelectParameters>
    </asp:ObjectDataSource>
    <telerik:RadCodeBlock ID="codeBlockEnd" runat="server" />
</asp:Content>
