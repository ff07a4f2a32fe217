<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.PreferenceConfigControlInterface" %>
<telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
<telerik:RadToolTipManager ID="RadToolTipManager1" runat="server" />
<telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel2" runat="server" />
<fieldset>
    <legend>Preferences</legend>
    <telerik:RadTextBox ID="txt_filter" runat="server" EmptyMessage="filter" />
    <telerik:RadButton ID="btn_filter" runat="server" Text="Filter" OnClick="btn_filter_Click" /><br />
    <telerik:RadListBox ID="lst_prefs" runat="server" AutoPostBack="true" DataTextField="UserName" DataValueField="Name"
        OnSelectedIndexChanged="ConfigKeyChosen" Height="300px" />
</fieldset>
<fieldset id="div_configChange" runat="server" visible="false">
    <legend>Change Preference</legend>
    <p><b><asp:Label ID="lbl_keyusername" runat="server" /></b> (<asp:Label ID="lbl_keyname" runat="server" />)</p>
    <p><asp:Label ID="lbl_description" runat="server" /></p>
    <p>
        <telerik:RadTextBox ID="txt_keystring" runat="server" />
        <telerik:RadNumericTextBox ID="txt_keynumericstring" runat="server" />
        <telerik:RadComboBox ID="drp_keyboolean" runat="server">
            <Items>
                <telerik:RadComboBoxItem Text="TRUE" Value="TRUE" />
                <telerik:RadComboBoxItem Text="FALSE" Value="FALSE" />
            </Items>
        </telerik:RadComboBox>
        <span id="div_timespan" runat="server">
            <telerik:RadNumericTextBox ID="txt_keytimespanHour" runat="server" Label="h" />
            <telerik:RadNumericTextBox ID="txt_keytimespanMinute" runat="server" Label="m" />
            <telerik:RadNumericTextBox ID="txt_keytimespanSecond" runat="server" Label="s" />
        </span>
        <telerik:RadButton ID="btn_updateConfig" runat="server" Text="Update" OnClick="UpdateToNewValue" />
        <asp:Label ID="lbl_feedback" runat="server" />
    </p>
    <p>
        default: <asp:Label ID="lbl_default" runat="server" />
        <telerik:RadButton ID="btn_backToDefault" runat="server" Text="Back to Default" OnClick="ChangeBackToDefault" />
        <asp:Label ID="lbl_defaultfeedback" runat="server" />
    </p>
</fieldset>
