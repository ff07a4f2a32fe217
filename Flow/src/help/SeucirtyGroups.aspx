<%@ Page Language="C#" AutoEventWireup="true" Inherits="Flow.help.SeucirtyGroups" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Security Groups</title>
</head>
<body>
    <form id="smc_form" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadGrid ID="RadGrid1" runat="server" AutoGenerateColumns="false" AllowSorting="true" OnNeedDataSource="RadGridReport_NeedDataSource" />
    </form>
</body>
</html>
