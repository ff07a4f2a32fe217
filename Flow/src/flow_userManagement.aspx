<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_userManagement" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadAjaxLoadingPanel ID="LoadingPanel_Default" runat="server"><asp:Image ID="ImageLoading" runat="server" AlternateText="loading" /></telerik:RadAjaxLoadingPanel>
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
    <telerik:RadWindow ID="SecurityHelpWindow" runat="server" NavigateUrl="~/help/SeucirtyGroups.aspx" Title="Security Groups" Width="600px" Height="400px" />
    <asp:ObjectDataSource ID="UserDataSource" runat="server" TypeName="Flow.Data.FlowUserDAO" DataObjectTypeName="Flow.Common.FlowUser"
        SelectMethod="GetCurrentUsers" UpdateMethod="Save" DeleteMethod="DeleteUser" OnSelected="Users_OnSelected" />
    <asp:ObjectDataSource ID="delUserSource" runat="server" TypeName="Flow.Data.FlowUserDAO" SelectMethod="GetRestorableUsers" />
    <asp:ObjectDataSource ID="HubDataSource" runat="server" TypeName="Flow.Data.HubDAO" SelectMethod="GetHubDropDownList">
        <SelectParameters><asp:Parameter Name="includeBlank" Type="Boolean" DefaultValue="true" /></SelectParameters>
    </asp:ObjectDataSource>
    <asp:ObjectDataSource ID="GroupDataSource" runat="server" TypeName="Flow.Data.FlowUserDAO" SelectMethod="GetUserGroupList" />
    <telerik:RadGrid ID="RadGridUsers" runat="server" DataSourceID="UserDataSource" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true" PageSize="20"
        AllowAutomaticUpdates="true" AllowAutomaticDeletes="true"
        OnNeedDataSource="RadGridUsers_NeedDataSource" OnItemCreated="RadGridUsers_ItemCreated" OnItemDataBound="RadGrid1_ItemDataBound"
        OnItemUpdated="RadGridUsers_ItemUpdated" OnItemInserted="RadGridUsers_ItemInserted" OnItemDeleted="RadGridUsers_ItemDeleted">
        <MasterTableView DataKeyNames="Id" EditMode="EditForms">
            <Columns>
                <telerik:GridEditCommandColumn UniqueName="EditColumn" />
                <telerik:GridBoundColumn DataField="LoginName" HeaderText="Login" SortExpression="LoginName" />
                <telerik:GridBoundColumn DataField="FirstName" HeaderText="First Name" SortExpression="FirstName" />
                <telerik:GridBoundColumn DataField="LastName" HeaderText="Last Name" SortExpression="LastName" />
                <telerik:GridBoundColumn DataField="Email" HeaderText="Email" SortExpression="Email" />
                <telerik:GridBoundColumn DataField="UserGroupName" HeaderText="Group" SortExpression="UserGroupName" />
                <telerik:GridBoundColumn DataField="HubName" HeaderText="Hub" SortExpression="HubName" />
                <telerik:GridBoundColumn DataField="LoginType" HeaderText="Login Type" SortExpression="LoginType" />
                <telerik:GridCheckBoxColumn DataField="Enabled" HeaderText="Enabled" />
                <telerik:GridButtonColumn UniqueName="DeleteColumn" CommandName="Delete" Text="Delete" ConfirmText="Delete this user?" />
            </Columns>
            <EditFormSettings EditFormType="Template">
                <FormTemplate>
                    <fieldset>
                        <legend>Edit User</legend>
                        <p>login<br /><asp:TextBox ID="txt_login" runat="server" Text='<%# Bind("LoginName") %>' /></p>
                        <p>first name<br /><asp:TextBox ID="txt_firstname" runat="server" Text='<%# Bind("FirstName") %>' /></p>
                        <p>last name<br /><asp:TextBox ID="txt_lastname" runat="server" Text='<%# Bind("LastName") %>' /></p>
                        <p>email<br /><asp:TextBox ID="txt_email" runat="server" Text='<%# Bind("Email") %>' /></p>
                        <p>security group<br /><asp:DropDownList ID="listGroups" runat="server" SelectedValue='<%# Bind("UserGroup") %>' OnDataBinding="listGroups_DataBinding" />
                            <asp:Button ID="btn_helpSecurity" runat="server" Text="?" CausesValidation="false" OnClientClick="return false;" /></p>
                        <p>hub<br /><asp:DropDownList ID="listHubs" runat="server" SelectedValue='<%# Bind("HubId") %>' OnDataBinding="listHubs_DataBinding" /></p>
                        <p>login type<br /><asp:DropDownList ID="listLoginType" runat="server" SelectedValue='<%# Bind("LoginType") %>' onchange="loginType_Changed(this.value)"
                            OnDataBinding="listLoginType_DataBinding" OnDataBound="listLoginType_DataBound" /></p>
                        <p id="rowLdapGroup">LDAP group<br /><asp:DropDownList ID="listLdapGroup" runat="server" SelectedValue='<%# Bind("LdapUserDnId") %>' OnDataBinding="listLdapGroup_DataBinding" /></p>
                        <div id="rowPassword">
                            <p>new password<br /><asp:TextBox ID="txt_password" runat="server" TextMode="Password" Text='<%# Bind("Password") %>' /></p>
                            <p>confirm password<br /><asp:TextBox ID="txt_pwdConfirm" runat="server" TextMode="Password" Text='<%# Bind("Password2") %>' />
                                <asp:CompareValidator ID="vld_pwdMatch" runat="server" ControlToValidate="txt_pwdConfirm" ControlToCompare="txt_password" ErrorMessage="the passwords do not match" Display="Dynamic" /></p>
                        </div>
                        <p><asp:CheckBox ID="chk_enabled" runat="server" Text="enabled" Checked='<%# Bind("Enabled") %>' /></p>
                        <asp:Button ID="btn_update" runat="server" Text="Update" CommandName="Update" />
                        <asp:Button ID="btn_cancel" runat="server" Text="Cancel" CommandName="Cancel" CausesValidation="false" />
                    </fieldset>
                </FormTemplate>
            </EditFormSettings>
        </MasterTableView>
    </telerik:RadGrid>
    <asp:Panel ID="panelUndel" runat="server">
        <fieldset>
            <legend>Restore a Deleted User</legend>
            <telerik:RadComboBox ID="listDeletedUsers" runat="server" DataSourceID="delUserSource" DataTextField="Name" DataValueField="Id" />
            <asp:Button ID="btnUndelete" runat="server" Text="Restore" OnClick="btnUndelete_Click" />
        </fieldset>
    </asp:Panel>
    <telerik:RadCodeBlock ID="codeBlockEnd" runat="server" />
</asp:Content>
