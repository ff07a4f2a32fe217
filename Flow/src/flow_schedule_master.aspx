<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.ScheduleMaster" %>
<%@ Register Src="~/Controls/Flow_ChannelSelector.ascx" TagPrefix="flow" TagName="ChannelSelector" %>
<%@ Register Src="~/Controls/Talmevia_StandardScheduleView_V2.ascx" TagPrefix="flow" TagName="ScheduleView" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <flow:ChannelSelector ID="Flow_ChannelSelector1" runat="server" OnChannelChanged="FCS1_OnChannelChanged" />
    <fieldset id="fld_scheduleCalendar" runat="server" visible="false" class="schedulePreview">
        <legend>Master Schedule</legend>
        <flow:ScheduleView ID="schd_preview" runat="server" ShowWeekViewTab="true" ShowMonthViewTab="true" UserResourceListEnabled="true" ShowGroupingOptions="true" />
    </fieldset>
</asp:Content>
