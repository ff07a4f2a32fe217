<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.Scheduler.AdvancedForm" %>
<%@ Register Src="~/Controls/Tags/TagEditor.ascx" TagPrefix="flow" TagName="TagEditor" %>
<div class="rsAdvancedEdit">
    <div class="rsAdvTitle">
        <asp:LinkButton ID="AdvancedEditCloseButton" runat="server" CommandName="Cancel" CausesValidation="false" Text="close" CssClass="rsAdvEditClose" />
    </div>
    <asp:Panel ID="AdvancedEditOptionsPanel" runat="server" CssClass="rsAdvOptions">
        <asp:Panel ID="BasicControlsPanel" runat="server" CssClass="rsAdvBasicControls" OnDataBinding="BasicControlsPanel_DataBinding">
            <telerik:RadTextBox ID="SubjectText" runat="server" Label="Subject" Width="100%" />
            <asp:RequiredFieldValidator ID="SubjectValidator" runat="server" ControlToValidate="SubjectText" Display="Dynamic" />
            <div>
                <telerik:RadDatePicker ID="StartDate" runat="server" />
                <telerik:RadTimePicker ID="StartTime" runat="server" />
                <asp:RequiredFieldValidator ID="StartDateValidator" runat="server" ControlToValidate="StartDate" Display="Dynamic" />
                <asp:RequiredFieldValidator ID="StartTimeValidator" runat="server" ControlToValidate="StartTime" Display="Dynamic" />
                <telerik:RadComboBox ID="TimeZonesDropDown" runat="server" />
                <asp:CheckBox ID="AllDayEvent" runat="server" />
            </div>
            <div id="itemEndTime" runat="server">
                End <telerik:RadDatePicker ID="EndDate" runat="server" />
                <telerik:RadTimePicker ID="EndTime" runat="server" />
                <asp:RequiredFieldValidator ID="EndDateValidator" runat="server" ControlToValidate="EndDate" Display="Dynamic" />
                <asp:RequiredFieldValidator ID="EndTimeValidator" runat="server" ControlToValidate="EndTime" Display="Dynamic" />
            </div>
            <asp:CustomValidator ID="DurationValidator" runat="server" Display="Dynamic" OnServerValidate="DurationValidator_OnServerValidate" />
            <asp:CustomValidator ID="ExpiryValidator" runat="server" Display="Dynamic" OnServerValidate="ExpiryValidator_OnServerValidate" />
            <asp:CustomValidator ID="TagTimeValidator" runat="server" Display="Dynamic" OnServerValidate="TagTimeValidator_OnServerValidate" />
        </asp:Panel>
        <asp:Panel ID="AdvancedControlsPanel" runat="server" CssClass="rsAdvMoreControls">
            <div id="itemExpires" runat="server">Expires <telerik:RadTimePicker ID="ExpiresTime" runat="server" /></div>
            <div id="itemDuration" runat="server">Duration (minutes) <telerik:RadNumericTextBox ID="txtDuration" runat="server" MinValue="1" /></div>
            <div id="itemTagTime" runat="server">Tag time <telerik:RadTimePicker ID="TagTime" runat="server" /></div>
            <div id="itemCountDown" runat="server">Count down to <telerik:RadDatePicker ID="CountDownToDate" runat="server" /> <telerik:RadTimePicker ID="CountDownToTime" runat="server" /></div>
            <div id="itemClient" runat="server">Client <telerik:RadComboBox ID="listClients" runat="server" /></div>
            <div id="itemRating" runat="server">Rating <telerik:RadComboBox ID="listRatings" runat="server" AllowCustomText="true" /></div>
            <div id="itemIsLive" runat="server"><asp:CheckBox ID="chkIsLive" runat="server" Text="Live" /></div>
            <asp:HiddenField ID="hdnResourceId" runat="server" />
            <flow:TagEditor ID="TagEditor1" runat="server" OnTagsChanged="TagEditor_OnTagsChanged" />
            <telerik:RadTextBox ID="DescriptionText" runat="server" Label="Description" TextMode="MultiLine" Columns="60" Rows="3" />
            <div>
                <telerik:RadSchedulerRecurrenceEditor ID="AppointmentRecurrenceEditor" runat="server" />
                <asp:LinkButton ID="ResetExceptions" runat="server" CausesValidation="false" OnClick="ResetExceptions_OnClick" />
                <asp:HiddenField ID="OriginalRecurrenceRule" runat="server" />
            </div>
            <telerik:RadCalendar ID="SharedCalendar" runat="server" Visible="false" />
        </asp:Panel>
    </asp:Panel>
    <asp:Panel ID="ButtonsPanel" runat="server" CssClass="rsAdvancedSubmitArea">
        <asp:LinkButton ID="UpdateButton" runat="server" Text="Save" CssClass="rsAdvEditSave" />
        <asp:LinkButton ID="CancelButton" runat="server" Text="Cancel" CommandName="Cancel" CausesValidation="false" CssClass="rsAdvEditCancel" />
    </asp:Panel>
</div>
