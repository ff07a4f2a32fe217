<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn_StandAlone.Master" AutoEventWireup="true" Inherits="Flow.flow_logout" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <p>You have been signed out.</p>
    <p><a href="default.aspx">sign in again</a></p>
</asp:Content>
