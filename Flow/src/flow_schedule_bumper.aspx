<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.ScheduleBumper" %>
<%@ Register Src="~/Controls/Flow_ChannelSelector.ascx" TagPrefix="flow" TagName="ChannelSelector" %>
<%@ Register Src="~/Controls/ResourceSelector.ascx" TagPrefix="flow" TagName="ResourceSelector" %>
<%@ Register Src="~/Controls/Talmevia_StandardScheduleView_V2.ascx" TagPrefix="flow" TagName="ScheduleView" %>
<%@ Register Src="~/Controls/Tags/TagEditor.ascx" TagPrefix="flow" TagName="TagEditor" %>
<%@ Register Src="~/Controls/ClientSelector.ascx" TagPrefix="flow" TagName="ClientSelector" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server">
        <asp:Image ID="Image2" runat="server" ImageUrl="~/images/loading.gif" AlternateText="Loading..." />
    </telerik:RadAjaxLoadingPanel>
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <flow:ChannelSelector ID="Flow_ChannelSelector1" runat="server" OnChannelChanged="FCS1_OnChannelChanged" />
    <fieldset id="fld_scheduleControls" runat="server" visible="false" class="scheduleControls">
        <legend id="legendEditSchedule" runat="server">Bumper Scheduling</legend>
        <div class="scheduleForm">
            <flow:ResourceSelector ID="resourceList" runat="server" ResourceTableName="bumper" ListHeaderText="Bumpers" OnResourceChanged="BugListIndexChanged" />
            <div>
                <label>Date</label>
                <telerik:RadDatePicker ID="dte_startDate" runat="server" AutoPostBack="true" OnSelectedDateChanged="CheckForProgram" />
                <asp:Label ID="lblDateFormat" runat="server" CssClass="dateFormat" />
            </div>
            <div><label>Start time</label> <telerik:RadTimePicker ID="tme_startTime" runat="server" /></div>
            <div><label>End time</label> <telerik:RadTimePicker ID="tme_endTime" runat="server" /></div>
            <div><label>Tag time</label> <telerik:RadTimePicker ID="tme_tagTime" runat="server" />
                <asp:Image ID="imgHelpTagTime" runat="server" ImageUrl="~/images/icons/help.png" AlternateText="?" />
                <telerik:RadToolTip ID="tipTagTime" runat="server" TargetControlID="imgHelpTagTime" Text="The time at which the tags are sent, between the start and the end." /></div>
            <telerik:RadSchedulerRecurrenceEditor ID="cal_recur" runat="server" />
            <flow:ClientSelector ID="clientList" runat="server" />
            <flow:TagEditor ID="TagEditor1" runat="server" Visible="false" OnTagsChanged="TagEditor_OnTagsChanged" />
            <asp:Button ID="btn_GO" runat="server" Text="Add to schedule" OnClick="btn_ADD_Click" />
            <asp:Label ID="lbl_addFeedback" runat="server" CssClass="flow_feedback" />
        </div>
        <telerik:RadAjaxPanel ID="SchedAjaxPanel" runat="server">
        <div class="schedulePreview">
            Schedule for <asp:Label ID="lbl_currentDate" runat="server" />
            <telerik:RadButton ID="btn_loadFullDay" runat="server" Text="Show full day" OnClick="btn_loadFullDay_Click" CausesValidation="false" />
            <flow:ScheduleView ID="schd_preview" runat="server" ResourceViewList="Program,Bumper" />
        </div>
        </telerik:RadAjaxPanel>
    </fieldset>
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
</asp:Content>
