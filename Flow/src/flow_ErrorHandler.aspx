<%@ Page Language="C#" AutoEventWireup="true" Inherits="Flow.ErrorHandler" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Flow Error</title>
    <link href="~/Styles/smc_style_flow.css" type="text/css" rel="stylesheet" runat="server" />
</head>
<body>
    <form id="errorForm" runat="server">
        <h1>Flow has encountered an error</h1>
        <p><asp:Label ID="exMessage" runat="server" /></p>
        <asp:Panel ID="LogFailedPanel" runat="server" Visible="false">
            <p>The error could not be written to the error log.</p>
        </asp:Panel>
        <asp:Panel ID="InnerErrorPanel" runat="server" Visible="false">
            <h2>Inner error</h2>
            <p><asp:Label ID="innerMessage" runat="server" /></p>
            <pre><asp:Label ID="innerTrace" runat="server" /></pre>
        </asp:Panel>
        <asp:Panel ID="tracePanel" runat="server">
            <pre><asp:Label ID="exTrace" runat="server" Visible="false" /></pre>
        </asp:Panel>
        <p><a href="~/default.aspx" runat="server">return to Flow</a></p>
    </form>
</body>
</html>
