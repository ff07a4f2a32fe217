<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.Maintenance.Maintenance" %>
<fieldset id="maintFieldset" runat="server" class="flow_maintenance">
    <legend>Maintenance</legend>
    <asp:Label ID="lbl_maintenanceDetails" runat="server" />
    <telerik:RadToolTip ID="tt_maintenanceMessage" runat="server" TargetControlID="lbl_maintenanceDetails"
        Text="Contact your supplier to renew the maintenance plan of your serial number." />
</fieldset>
