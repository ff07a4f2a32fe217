<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_home" %>
<%@ Register Src="~/Controls/Maintenance/Maintenance.ascx" TagPrefix="flow" TagName="Maintenance" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <flow:Maintenance ID="maintMessage" runat="server" />
    <div class="flow_dashboard">
        <asp:Label ID="lbl_col1" runat="server" />
        <asp:Label ID="lbl_col2" runat="server" />
    </div>
    <asp:UpdatePanel ID="upd_channelStatus" runat="server">
        <ContentTemplate>
            <fieldset class="oneThird">
                <legend>On Air</legend>
                <asp:Label ID="lbl_channelControl" runat="server" />
            </fieldset>
            <asp:Timer ID="timerRefresh" runat="server" OnTick="timerRefresh_Tick" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
