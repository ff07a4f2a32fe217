<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.Lower3rdV2" %>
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
        <legend id="legendEditSchedule" runat="server">Snipe Scheduling</legend>
        <div class="scheduleForm">
            <flow:ResourceSelector ID="resourceList" runat="server" ResourceTableName="lower3rd" ListHeaderText="Snipes" OnResourceChanged="ResourceListIndexChanged" />
            <div>
                <label>Date</label>
                <telerik:RadDatePicker ID="dte_startDate" runat="server" AutoPostBack="true" OnSelectedDateChanged="CheckForProgram" />
                <asp:Label ID="lblDateFormat" runat="server" CssClass="dateFormat" />
            </div>
            <div><label>Start time</label> <telerik:RadTimePicker ID="tme_startTime" runat="server" /></div>
            <div><label>End (expiry) time</label> <telerik:RadTimePicker ID="tme_endTime" runat="server" />
                <asp:LinkButton ID="btnProgramEndTime" runat="server" Enabled="false" CausesValidation="false" OnClientClick="return setProgramEndTime(this);" /></div>
            <div><label>Tag time</label> <telerik:RadTimePicker ID="tme_tagTime" runat="server" />
                <asp:Image ID="imgHelpTagTime" runat="server" ImageUrl="~/images/icons/help.png" AlternateText="?" />
                <telerik:RadToolTip ID="tipTagTime" runat="server" TargetControlID="imgHelpTagTime" Text="The time at which the tags are sent, between the start and the end." /></div>
            <div>
                <telerik:RadButton ID="btnTimed" runat="server" ToggleType="CheckBox" ButtonType="ToggleButton" Text="Timed" CausesValidation="false" />
                <span id="imgTimedSnipe" runat="server" class="snipeTimed">timed snipe: ends at the end time</span>
                <span id="imgSnipe" runat="server" class="snipePlain">snipe: plays once</span>
                <asp:Image ID="imgHelpTimed" runat="server" ImageUrl="~/images/icons/help.png" AlternateText="?" />
                <telerik:RadToolTip ID="tipTimed" runat="server" TargetControlID="imgHelpTimed" Text="A timed snipe stays on air until its end (expiry) time; a plain snipe plays once." />
            </div>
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
            <flow:ScheduleView ID="schd_preview" runat="server" ResourceViewList="Program,TimedSnipe,Snipe" />
        </div>
        </telerik:RadAjaxPanel>
    </fieldset>
    <telerik:RadScriptBlock ID="ScriptBlock1" runat="server">
        <script type="text/javascript">
            function setProgramEndTime(link) {
                var t = link.getAttribute('jTime');
                if (t) {
                    var d = new Date(parseFloat(t));
                    document.getElementById('<%= tme_endTime.ClientID %>_dateInput').value = ('0' + d.getHours()).slice(-2) + ':' + ('0' + d.getMinutes()).slice(-2);
                }
                return false;
            }
        </script>
    </telerik:RadScriptBlock>
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
</asp:Content>
