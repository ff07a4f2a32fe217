<%@ Page Language="C#" AutoEventWireup="true" Inherits="Flow.tagEditor" %>
<%@ Register Src="~/Controls/Tags/TagEditor.ascx" TagPrefix="flow" TagName="TagEditor" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Dynamic Fields</title>
</head>
<body>
    <form id="formTagEditor" runat="server">
        <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
        <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
        <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
        <asp:Panel ID="Panel1" runat="server">
            <flow:TagEditor ID="TagEditor1" runat="server" DataSource='<%# TagValueList %>' IsResourceItem="false" ShowSaveButton="true" ShowCancelButton="true"
                OnSaveTags="TagEditor_OnSaveTags" OnTagsChanged="TagEditor_OnTagsChanged" />
        </asp:Panel>
        <telerik:RadScriptBlock ID="RadScriptBlock2" runat="server">
            <script type="text/javascript">
                var newCount = 0, updatedCount = 0;
                function returnToParent(cancelled) {
                    var frame = window.frameElement, w = frame ? frame.parentNode : null;
                    while (w && w.nodeType === 1 && !w.close) w = w.parentNode;
                    if (w && w.nodeType !== 1) w = null;
                    if (w) w.close({ cancelled: cancelled, newCount: newCount, updatedCount: updatedCount });
                    else window.close();
                }
            </script>
        </telerik:RadScriptBlock>
    </form>
</body>
</html>
