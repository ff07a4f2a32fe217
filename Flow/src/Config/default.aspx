<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn_StandAlone.Master" AutoEventWireup="true" Inherits="System.Web.UI.Page" %>
<%@ Register Src="~/Controls/SerialControl.ascx" TagPrefix="flow" TagName="SerialControl" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <flow:SerialControl ID="serialControl" runat="server" />
    <p><a href="../default.aspx">sign in</a></p>
</asp:Content>
