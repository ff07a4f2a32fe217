<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.ClientSelector" %>
<h3 id="listHeader" runat="server">Client</h3>
<telerik:RadComboBox ID="listClient" runat="server" OnInit="listClient_Init" />
