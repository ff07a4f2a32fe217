<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_program_management" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <asp:ObjectDataSource ID="ProgramDataSource" runat="server" TypeName="Flow.FlowCode.ProgramDAO" DataObjectTypeName="Flow.FlowCode.Program"
        SelectMethod="GetProgramList" DeleteMethod="DeleteProgram" />
    <asp:ObjectDataSource ID="ProgramRatingsDataSource" runat="server" TypeName="Flow.FlowCode.ProgramRatingsDAO" SelectMethod="GetProgramRatingsList" />
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server">
        <asp:Image ID="Image1" runat="server" ImageUrl="~/images/loading.gif" AlternateText="Loading..." />
    </telerik:RadAjaxLoadingPanel>
    <telerik:RadGrid ID="RadGrid1" runat="server" DataSourceID="ProgramDataSource" AllowPaging="true" PageSize="20" AllowSorting="true" AllowAutomaticDeletes="true"
        OnPreRender="RadGrid1_PreRender" OnItemCreated="RadGrid1_ItemCreated" OnItemDataBound="RadGrid1_ItemDataBound" OnItemCommand="RadGrid1_ItemCommand"
        OnUpdateCommand="RadGrid1_UpdateCommand" OnItemDeleted="RadGrid1_ItemDeleted" OnSortCommand="RadGrid1_SortCommand">
        <MasterTableView DataKeyNames="Id" CommandItemDisplay="Top">
            <CommandItemSettings AddNewRecordText="Add program" />
            <Columns>
                <telerik:GridBoundColumn DataField="Name" SortExpression="name" HeaderText="Name" />
                <telerik:GridBoundColumn DataField="ShortName" HeaderText="Short name" />
                <telerik:GridBoundColumn DataField="NameLine1" HeaderText="Line 1" />
                <telerik:GridBoundColumn DataField="NameLine2" HeaderText="Line 2" />
                <telerik:GridBoundColumn DataField="Hashtag" HeaderText="Hashtag" />
                <telerik:GridBoundColumn DataField="Duration" HeaderText="Duration (min)" />
                <telerik:GridBoundColumn DataField="Rating" HeaderText="Rating" />
                <telerik:GridTemplateColumn UniqueName="Extras" HeaderText="Dynamic fields">
                    <ItemTemplate><a href="javascript:void(0)" onclick="openEditTags(<%# Eval("Id") %>, <%# Flow.Common.FlowUser.CurrentUserHubId %>, false); return false;">fields</a></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridEditCommandColumn UniqueName="EditColumn" />
                <telerik:GridButtonColumn UniqueName="DeleteColumn" CommandName="Delete" Text="Delete" ConfirmText="Delete this program?" />
            </Columns>
            <EditFormSettings EditFormType="Template">
                <FormTemplate>
                    <table>
                        <tr><td>Name:</td><td><asp:TextBox ID="txt_name" runat="server" Text='<%# Bind("Name") %>' /></td></tr>
                        <tr><td>Short name:</td><td><asp:TextBox ID="txt_shortName" runat="server" Text='<%# Bind("ShortName") %>' /></td></tr>
                        <tr><td>Line 1:</td><td><asp:TextBox ID="txt_line1" runat="server" Text='<%# Bind("NameLine1") %>' /></td></tr>
                        <tr><td>Line 2:</td><td><asp:TextBox ID="txt_line2" runat="server" Text='<%# Bind("NameLine2") %>' /></td></tr>
                        <tr><td>Hashtag:</td><td><asp:TextBox ID="txt_hashtag" runat="server" Text='<%# Bind("Hashtag") %>' /></td></tr>
                        <tr><td>Duration (min):</td><td><telerik:RadNumericTextBox ID="txt_duration" runat="server" ShowSpinButtons="true" Text='<%# Bind("Duration") %>'><NumberFormat DecimalDigits="0" /></telerik:RadNumericTextBox></td></tr>
                        <tr><td>Rating:</td><td>
                            <telerik:RadComboBox ID="list_ratings" runat="server" AllowCustomText="true" DataSourceID="ProgramRatingsDataSource" DataTextField="code" DataValueField="code"
                                Text='<%# Bind("Rating") %>' OnDataBound="list_ratingsDataBound" />
                            <asp:CustomValidator ID="vld_ratingValid" runat="server" ControlToValidate="list_ratings" OnServerValidate="RatingValidate" Display="Dynamic" />
                        </td></tr>
                        <tr id="bodyDynamics" runat="server"><td>Dynamic fields:</td><td><asp:ImageButton ID="btnEditTags" runat="server" AlternateText="Edit dynamic fields" /></td></tr>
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
    <telerik:RadWindow ID="RadWindowTagsEditor" runat="server" Title="Dynamic fields" Width="600px" Height="450px" Modal="true" />
    <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server">
        <script type="text/javascript">
            function openEditTags(id, hubId, fromSchedule) {
                var w = document.getElementById('<%= RadWindowTagsEditor.ClientID %>');
                w.setUrl('tagEditor.aspx?r=' + id + '&t=Program&h=' + hubId);
                w.show();
            }
        </script>
    </telerik:RadCodeBlock>
</asp:Content>
