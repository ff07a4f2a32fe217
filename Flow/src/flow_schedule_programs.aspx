<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_schedule_programs" %>
<%@ Register Src="~/Controls/Flow_ChannelSelector.ascx" TagPrefix="flow" TagName="ChannelSelector" %>
<%@ Register Src="~/Controls/Talmevia_StandardScheduleView_V2.ascx" TagPrefix="flow" TagName="ScheduleView" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <flow:ChannelSelector ID="Flow_ChannelSelector1" runat="server" OnChannelChanged="FCS1_OnChannelChanged" />
    <asp:SqlDataSource ID="ProgramDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:FlowConnection %>" ProviderName="MySql.Data.MySqlClient"
        SelectCommand="SELECT `id`, `name`, `duration`, `rating` FROM `program` ORDER BY `name`;" />
    <asp:ObjectDataSource ID="RatingDataSource" runat="server" TypeName="Flow.FlowCode.ProgramRatingsDAO" SelectMethod="GetProgramRatingsList" />
    <asp:Panel ID="panel_scheduleControls" runat="server" Visible="false" CssClass="scheduleControls">
        <fieldset>
            <legend id="legendEditSchedule" runat="server">Program Scheduling</legend>
            <div><label>Program</label>
                <telerik:RadComboBox ID="list_programs" runat="server" AllowCustomText="true" DataSourceID="ProgramDataSource"
                    OnItemDataBound="list_programs_ItemDataBound" onchange="DisableAddButton(false)" /></div>
            <div><label>Rating</label>
                <telerik:RadComboBox ID="list_ratings" runat="server" AllowCustomText="true" DataSourceID="RatingDataSource"
                    DataTextField="code" DataValueField="code" OnDataBound="list_ratingsDataBound" /></div>
            <div><label>Duration (minutes)</label> <telerik:RadNumericTextBox ID="txt_duration" runat="server" MinValue="1" /></div>
            <div>
                <label>Date</label>
                <telerik:RadDatePicker ID="dte_startDate" runat="server" AutoPostBack="true" OnSelectedDateChanged="DateChanged" />
                <asp:Label ID="lblDateFormat" runat="server" CssClass="dateFormat" />
            </div>
            <div><label>Start time</label> <telerik:RadTimePicker ID="tme_startTime" runat="server" /></div>
            <telerik:RadSchedulerRecurrenceEditor ID="cal_recur" runat="server" />
            <div><asp:CheckBox ID="chk_isLive" runat="server" Text="Live" /></div>
            <asp:Button ID="btn_savePrograms" runat="server" Text="Add to schedule" OnClick="btn_savePrograms_OnClick" />
            <asp:Label ID="lbl_scheduleSuccess" runat="server" CssClass="flow_feedback" Text="program scheduled" />
        </fieldset>
    </asp:Panel>
    <fieldset id="fld_scheduleCalendar" runat="server" visible="false" class="schedulePreview">
        <legend><asp:Label ID="legendSchedule" runat="server" /></legend>
        <flow:ScheduleView ID="schd_preview" runat="server" ResourceViewList="Program" />
    </fieldset>
    <telerik:RadScriptBlock ID="ScriptBlock1" runat="server">
        <script type="text/javascript">
            function DisableAddButton(disabled) {
                var b = document.getElementById('<%= btn_savePrograms.ClientID %>');
                if (b) b.disabled = disabled;
            }
        </script>
    </telerik:RadScriptBlock>
</asp:Content>
