<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_collisionManagement" %>
<%@ Register Src="~/Controls/Flow_ChannelSelector.ascx" TagPrefix="flow" TagName="ChannelSelector" %>
<%@ Register Src="~/Controls/Talmevia_StandardScheduleView_V2.ascx" TagPrefix="flow" TagName="ScheduleView" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server">
        <asp:Image ID="Image1" runat="server" ImageUrl="~/images/loading.gif" AlternateText="Loading..." />
    </telerik:RadAjaxLoadingPanel>
    <flow:ChannelSelector ID="Flow_ChannelSelector1" runat="server" ListType="COLLISION" OnChannelChanged="FCS1_OnChannelChanged" />
    <asp:ObjectDataSource ID="CollisionDataSource" runat="server" TypeName="Flow.FlowCode.ScheduleDAO" SelectMethod="GetCollisionList">
        <SelectParameters>
            <asp:SessionParameter Name="channelId" SessionField="currentChannel" Type="Int32" />
            <asp:Parameter Name="includeAllowed" Type="Boolean" DefaultValue="false" />
        </SelectParameters>
    </asp:ObjectDataSource>
    <asp:Panel ID="panelControls" runat="server" Visible="false">
        <fieldset id="fld_Edit" runat="server">
            <legend id="legendControls" runat="server">Collisions</legend>
            <telerik:RadListBox ID="listCollisions" runat="server" DataSourceID="CollisionDataSource" AutoPostBack="true" Height="300px"
                EmptyMessage="No collisions." OnItemDataBound="listCollision_ItemDataBound" OnSelectedIndexChanged="listCollision_SelectedIndexChanged" />
        </fieldset>
        <asp:Panel ID="panelSchedule" runat="server">
            <asp:Label ID="lblScheduleDate" runat="server" CssClass="scheduleDate" />
            <flow:ScheduleView ID="schd_preview" runat="server" OnScheduleChanged="scheduleView_ScheduleChanged" />
        </asp:Panel>
    </asp:Panel>
</asp:Content>
