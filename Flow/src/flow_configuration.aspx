<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="System.Web.UI.Page" %>
<%@ Register Src="~/Controls/PreferenceConfigControlInterface.ascx" TagPrefix="flow" TagName="Preferences" %>
<script runat="server">
    // The dashboard offers this page to system administrators only.
    protected void Page_Load(object sender, EventArgs e)
    {
        Flow.Common.UserAuthenticationHelper.CheckLoginAndSecurityAccess("default.aspx?msg=13", "SYSADM");
        Flow.FlowCode.TalmeviaHelper.SetTitle("System Configuration", Page);
    }
</script>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <flow:Preferences ID="prefConfig" runat="server" />
</asp:Content>
