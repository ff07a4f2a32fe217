<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.Talmevia_StandardScheduleView_V2" %>
<%@ Register Src="~/Controls/Scheduler/AdvancedForm.ascx" TagPrefix="flow" TagName="AdvancedForm" %>
<telerik:RadAjaxManagerProxy ID="RadAjaxProxy1" runat="server" />
<telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server">
    <asp:Image ID="Image1" runat="server" ImageUrl="~/images/loading.gif" AlternateText="Loading..." />
</telerik:RadAjaxLoadingPanel>
<div class="scheduleOptions">
    <telerik:RadButton ID="btn_refresh" runat="server" Text="Refresh" OnClick="BtnRefreshClick" CausesValidation="false" />
    <telerik:RadComboBox ID="listResourceOption" runat="server" CheckBoxes="true" AutoPostBack="true" Visible="false" OnItemChecked="listResourceOption_Changed" />
    <asp:CheckBox ID="chkGroupResources" runat="server" Text="Group by resource" AutoPostBack="true" Visible="false" OnCheckedChanged="chkGroupResource_Changed" />
    <asp:CheckBox ID="chkGroupDate" runat="server" Text="Group by date" AutoPostBack="true" Visible="false" Enabled="false" Checked="true" OnCheckedChanged="chkGroupDate_Changed" />
</div>
<div id="div_legend" runat="server" visible="false" class="scheduleLegend">
    <asp:PlaceHolder ID="pnl_buttons" runat="server" />
</div>
<telerik:RadTabStrip ID="tab_scheduleView" runat="server" SelectedIndex="0" OnTabClick="tab_scheduleView_TabClick">
    <Tabs>
        <telerik:RadTab Text="Day" Value="day" />
        <telerik:RadTab Text="List" Value="list" />
        <telerik:RadTab Text="Week" Value="week" />
        <telerik:RadTab Text="Month" Value="month" />
    </Tabs>
</telerik:RadTabStrip>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
    <ContentTemplate>
        <telerik:RadScheduler ID="schd_resources" runat="server" ReadOnly="true" OnInit="InitHappened"
            CustomAttributeNames="ResourceID, RecurrenceRule, TagTime, CountdownTo, Expiry, Rating, IsLive, SponsorId, UserModifiedName"
            OnNavigationComplete="NavigationComplete" OnAppointmentDelete="Scheduler_AppointmentDeleteV2"
            OnAppointmentUpdate="Scheduler_AppointmentUpdate" OnAppointmentInsert="Scheduler_AppointmentInsert"
            OnAppointmentDataBound="Scheduler_AppointmentDataBound" OnAppointmentCreated="Scheduler_AppointmentCreated"
            OnDataBound="Scheduler_DataBound" OnTimeSlotCreated="RadScheduler1_TimeSlotCreated">
            <AppointmentContextMenus>
                <telerik:RadSchedulerContextMenu ID="SchedulerAppointmentContextMenu" runat="server">
                    <Items>
                        <telerik:RadMenuItem Text="Edit" Value="CommandEdit" />
                        <telerik:RadMenuItem Text="Delete" Value="CommandDelete" />
                    </Items>
                </telerik:RadSchedulerContextMenu>
                <telerik:RadSchedulerContextMenu ID="SchedulerProgramContextMenu" runat="server">
                    <Items>
                        <telerik:RadMenuItem Text="Go to program" Value="goToProgram" />
                        <telerik:RadMenuItem Text="Edit" Value="CommandEdit" />
                        <telerik:RadMenuItem Text="Delete" Value="CommandDelete" />
                    </Items>
                </telerik:RadSchedulerContextMenu>
            </AppointmentContextMenus>
            <AdvancedEditTemplate>
                <flow:AdvancedForm ID="AdvancedEditForm1" runat="server" Mode="Edit"
                    Subject='<%# Bind("Subject") %>' Description='<%# Bind("Description") %>'
                    Start='<%# Bind("Start") %>' End='<%# Bind("End") %>'
                    RecurrenceRuleText='<%# Bind("RecurrenceRule") %>' TimeZoneID='<%# Bind("TimeZoneID") %>'
                    ResourceIdStr='<%# Bind("Attributes[\"ResourceID\"]") %>' TagTimeStr='<%# Bind("Attributes[\"TagTime\"]") %>'
                    CountDownStr='<%# Bind("Attributes[\"CountdownTo\"]") %>' ExpiresStr='<%# Bind("Attributes[\"Expiry\"]") %>'
                    SponsorIdStr='<%# Bind("Attributes[\"SponsorId\"]") %>' Rating='<%# Bind("Attributes[\"Rating\"]") %>'
                    IsLive='<%# Bind("Attributes[\"IsLive\"]") %>' DynamicTags='<%# Bind("Attributes[\"DynamicTags\"]") %>' />
            </AdvancedEditTemplate>
        </telerik:RadScheduler>
    </ContentTemplate>
</asp:UpdatePanel>
<telerik:RadToolTipManager ID="RadToolTipManager1" runat="server" OnAjaxUpdate="RadToolTipManager1_AjaxUpdate" />
<telerik:RadWindowManager ID="RadWindowManager1" runat="server">
    <Windows>
        <telerik:RadWindow ID="RadWindowTagsEditor" runat="server" Title="Dynamic Fields" Width="700px" Height="500px" Modal="true" />
    </Windows>
</telerik:RadWindowManager>
<telerik:RadScriptBlock ID="RadScriptBlock1" runat="server">
    <script type="text/javascript">
        var tagEditor = {
            ReRegister: function () { }
        };
        function openEditTags(recId, hubId, reload) {
            var w = document.getElementById('<%= RadWindowTagsEditor.ClientID %>');
            w.setUrl('<%= ResolveUrl("~/tagEditor.aspx") %>?r=' + recId + '&t=Program&h=' + hubId);
            w.show();
        }
    </script>
</telerik:RadScriptBlock>
