<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_urlApiAccess" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server" />
    <telerik:RadTabStrip ID="tabNav" runat="server" OnClientTabSelected="bladeTabSelected">
        <Tabs>
            <telerik:RadTab Text="Programs" Value="Programs" />
            <telerik:RadTab Text="As-Run" Value="AsRun" />
            <telerik:RadTab Text="Clients" Value="Client" />
        </Tabs>
    </telerik:RadTabStrip>
    <asp:HiddenField ID="hdnTabClass" runat="server" />
    <asp:PlaceHolder ID="hdnCsvPlaceholder" runat="server">
        <asp:HiddenField ID="hdnCsvStateAsRun" runat="server" />
        <asp:HiddenField ID="hdnCsvStatePrograms" runat="server" />
        <asp:HiddenField ID="hdnCsvStateClient" runat="server" />
    </asp:PlaceHolder>
    <asp:Panel ID="panelPrograms" runat="server" CssClass="Programs">
        <fieldset><legend>Program schedule</legend>
            Format: <asp:DropDownList ID="listProgramsFormat" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ProgramsOption_Changed" onchange="bladeFormatChanged(this, 'Programs')">
                <asp:ListItem Value="xml">XML</asp:ListItem><asp:ListItem Value="json">JSON</asp:ListItem><asp:ListItem Value="csv">CSV</asp:ListItem>
            </asp:DropDownList>
            Channel: <telerik:RadComboBox ID="listProgramsChannel" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ProgramsOption_Changed" />
            Start: <telerik:RadComboBox ID="listProgramsStart" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ProgramsOption_Changed">
                <Items>
                    <telerik:RadComboBoxItem Text="Start date below" Value="date" />
                    <telerik:RadComboBoxItem Text="Now" Value="now" />
                    <telerik:RadComboBoxItem Text="Next program" Value="next" />
                </Items>
            </telerik:RadComboBox>
            <br />End:
            <asp:RadioButton ID="radioProgramsEndCount" runat="server" GroupName="programsEnd" Text="after" />
            <telerik:RadNumericTextBox ID="numProgramShowCount" runat="server" MinValue="1" Width="50px"><NumberFormat DecimalDigits="0" /></telerik:RadNumericTextBox> programs
            <asp:RadioButton ID="radioProgramsEndDate" runat="server" GroupName="programsEnd" Text="at the end date below" Checked="true" />
            <br />Time adjust (h / min):
            <telerik:RadNumericTextBox ID="txtHours" runat="server" MinValue="-23" MaxValue="23" Width="40px"><NumberFormat DecimalDigits="0" /></telerik:RadNumericTextBox>
            <telerik:RadNumericTextBox ID="txtMins" runat="server" MinValue="-59" MaxValue="59" Width="40px"><NumberFormat DecimalDigits="0" /></telerik:RadNumericTextBox>
            <br /><asp:TextBox ID="txtProgramsQuery" runat="server" Width="90%" ReadOnly="true" />
            <asp:Button ID="btnGenPrograms" runat="server" Text="Make URL" OnClick="ProgramsOption_Changed" />
            <asp:Button ID="btnPrograms" runat="server" Text="Try it" />
        </fieldset>
    </asp:Panel>
    <asp:Panel ID="panelAsRun" runat="server" CssClass="AsRun">
        <fieldset><legend>As-Run report</legend>
            Format: <asp:DropDownList ID="listAsRunFormat" runat="server" AutoPostBack="true" OnSelectedIndexChanged="AsRunOption_Changed" onchange="bladeFormatChanged(this, 'AsRun')">
                <asp:ListItem Value="xml">XML</asp:ListItem><asp:ListItem Value="json">JSON</asp:ListItem><asp:ListItem Value="csv">CSV</asp:ListItem>
            </asp:DropDownList>
            Channel: <telerik:RadComboBox ID="listAsRunChannel" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UpdateOnSelection" />
            Client: <telerik:RadComboBox ID="listAsRunClients" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UpdateOnSelection" />
            Program: <telerik:RadComboBox ID="listAsRunPrograms" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UpdateOnSelection" />
            Clip: <telerik:RadComboBox ID="listAsRunClips" runat="server" AutoPostBack="true" OnSelectedIndexChanged="AsRunOption_Changed" />
            <br /><asp:TextBox ID="txtAsRunQuery" runat="server" Width="90%" ReadOnly="true" />
            <asp:Button ID="btnGenAsRun" runat="server" Text="Make URL" OnClick="AsRunOption_Changed" />
            <asp:Button ID="btnAsRun" runat="server" Text="Try it" />
        </fieldset>
    </asp:Panel>
    <asp:Panel ID="panelClient" runat="server" CssClass="Client">
        <fieldset><legend>Clients</legend>
            Format: <asp:DropDownList ID="listClientFormat" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ClientOption_Changed" onchange="bladeFormatChanged(this, 'Client')">
                <asp:ListItem Value="xml">XML</asp:ListItem><asp:ListItem Value="json">JSON</asp:ListItem><asp:ListItem Value="csv">CSV</asp:ListItem>
            </asp:DropDownList>
            Clients: <telerik:RadComboBox ID="listClientState" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ClientOption_Changed">
                <Items>
                    <telerik:RadComboBoxItem Text="Active" Value="active" Selected="true" />
                    <telerik:RadComboBoxItem Text="Inactive" Value="inactive" />
                    <telerik:RadComboBoxItem Text="All" Value="all" />
                </Items>
            </telerik:RadComboBox>
            <br /><asp:TextBox ID="txtClientQuery" runat="server" Width="90%" ReadOnly="true" />
            <asp:Button ID="btnGenClient" runat="server" Text="Make URL" OnClick="ClientOption_Changed" />
            <asp:Button ID="btnClientTest" runat="server" Text="Try it" />
        </fieldset>
    </asp:Panel>
    <asp:Panel ID="panelCsvOptions" runat="server" style="display:none">
        <fieldset><legend>CSV</legend>
            <asp:CheckBox ID="chkShowCsvHeaders" runat="server" Text="Header row" />
            Separator: <asp:DropDownList ID="listCsvSeparator" runat="server" onchange="bladeSeparatorChanged(this)">
                <asp:ListItem Value="comma">Comma</asp:ListItem><asp:ListItem Value="bar">Bar (|)</asp:ListItem>
                <asp:ListItem Value="tab">Tab</asp:ListItem><asp:ListItem Value="custom">Custom</asp:ListItem>
            </asp:DropDownList>
            <asp:TextBox ID="txtCsvCustomSeparator" runat="server" Columns="3" Enabled="false" />
            <asp:HiddenField ID="hdnCsvSeparatorType" runat="server" />
        </fieldset>
    </asp:Panel>
    <asp:Panel ID="panelDates" runat="server">
        <fieldset><legend>Dates</legend>
            Start: <telerik:RadDatePicker ID="pick_StartDate" runat="server" DateInput-DateFormat="yyyy-MM-dd" /> <asp:Label ID="lblStartDateFormat" runat="server" />
            <telerik:RadTimePicker ID="pick_StartTime" runat="server" SharedTimeViewID="sharedTimeView" /> <asp:Label ID="lblStartTimeFormat" runat="server" Text="HH:mm" />
            <asp:CustomValidator ID="CustomValidator_StartDate" runat="server" Display="Dynamic" ErrorMessage="invalid start" />
            <br />End: <telerik:RadDatePicker ID="pick_EndDate" runat="server" DateInput-DateFormat="yyyy-MM-dd" /> <asp:Label ID="lblEndDateFormat" runat="server" />
            <telerik:RadTimePicker ID="pick_EndTime" runat="server" SharedTimeViewID="sharedTimeView" /> <asp:Label ID="lblEndTimeFormat" runat="server" Text="HH:mm" />
            <asp:CustomValidator ID="CustomValidator_EndDate" runat="server" Display="Dynamic" ErrorMessage="invalid end" />
            <telerik:RadTimeView ID="sharedTimeView" runat="server" Interval="00:30:00" />
        </fieldset>
    </asp:Panel>
    <asp:CheckBox ID="chkTimestamps" runat="server" Text="Timestamp" />
    <asp:CheckBox ID="chkFormatting" runat="server" Text="Pretty format" />
    <asp:CheckBox ID="chkNewlines" runat="server" Text="New lines" />
    <asp:CheckBox ID="chkOdbcDates" runat="server" Text="ODBC dates" />
    <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server">
        <script type="text/javascript">
            var blade = { tab: '<%= hdnTabClass.ClientID %>', csv: '<%= panelCsvOptions.ClientID %>', sep: '<%= hdnCsvSeparatorType.ClientID %>', custom: '<%= txtCsvCustomSeparator.ClientID %>',
                Programs: ['<%= panelPrograms.ClientID %>', '<%= hdnCsvStatePrograms.ClientID %>'], AsRun: ['<%= panelAsRun.ClientID %>', '<%= hdnCsvStateAsRun.ClientID %>'],
                Client: ['<%= panelClient.ClientID %>', '<%= hdnCsvStateClient.ClientID %>'] };
            function bladeShowCsv() {
                var p = blade[document.getElementById(blade.tab).value];
                document.getElementById(blade.csv).style.display = p && document.getElementById(p[1]).value == 'CSV' ? 'block' : 'none';
            }
            function bladeTabSelected(sender, args) {
                var v = args.get_tab().get_value();
                document.getElementById(blade.tab).value = v;
                ['Programs', 'AsRun', 'Client'].forEach(function (k) { var p = document.getElementById(blade[k][0]); if (p) p.style.display = k == v ? '' : 'none'; });
                bladeShowCsv();
            }
            function bladeFormatChanged(list, tab) { document.getElementById(blade[tab][1]).value = list.value.toUpperCase(); bladeShowCsv(); }
            function bladeSeparatorChanged(list) { document.getElementById(blade.sep).value = list.value; document.getElementById(blade.custom).disabled = list.value != 'custom'; }
            function OpenLink(btn, textboxId) { var u = document.getElementById(textboxId).value; if (u) window.open(u, '_blank'); }
        </script>
    </telerik:RadCodeBlock>
</asp:Content>
