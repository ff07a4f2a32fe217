<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_userPassChange" %>
<%@ Register Src="~/Controls/sr_userauth_passchange.ascx" TagPrefix="flow" TagName="PassChange" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <flow:PassChange ID="sr_userauth_passchange1" runat="server" />
</asp:Content>
