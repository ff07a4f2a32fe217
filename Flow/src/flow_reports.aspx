<%@ Page Language="C#" MasterPageFile="~/GalbeVik_SingleColumn.master" AutoEventWireup="true" Inherits="Flow.flow_reports" %>
<asp:Content ContentPlaceHolderID="content_mainCol" runat="server">
    <telerik:RadScriptBlock ID="RadCodeValidations" runat="server" />
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server">
        <asp:Image ID="Image1" runat="server" AlternateText="loading" />
    </telerik:RadAjaxLoadingPanel>
    <fieldset id="fld_reporttype" runat="server">
        <legend id="lgn_reporttype" runat="server">Report</legend>
        <p>
            <asp:Label ID="col_lbl_reportType" runat="server" AssociatedControlID="drp_reportType" Text="report" />
            <asp:DropDownList ID="drp_reportType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="reportType_SelectedIndexChanged" />
            <asp:Label ID="lbl_reportType" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredField_Type" runat="server" ControlToValidate="drp_reportType" ErrorMessage="choose a report" Display="Dynamic" />
        </p>
        <p>
            <asp:Label ID="col_lbl_StartDate" runat="server" Text="start" />
            <telerik:RadDateTimePicker ID="pick_StartDate" runat="server" AutoPostBack="true" SharedTimeViewID="sharedTimeView" OnSelectedDateChanged="filterDate_OnChange" />
            <asp:Label ID="lblStartDateFormat" runat="server" />
            <asp:Label ID="lbl_StartDate" runat="server" />
            <asp:CustomValidator ID="CustomValidator_StartDateParam" runat="server" Display="Dynamic" />
            <asp:RequiredFieldValidator ID="RequiredField_StartDate" runat="server" ControlToValidate="pick_StartDate" EnableClientScript="false" ErrorMessage="enter a start date" Display="Dynamic" />
            <asp:CustomValidator ID="CustomValidator_StartDate" runat="server" Display="Dynamic" />
        </p>
        <p>
            <asp:Label ID="col_lbl_EndDate" runat="server" Text="end" />
            <telerik:RadDateTimePicker ID="pick_EndDate" runat="server" AutoPostBack="true" SharedTimeViewID="sharedTimeView" OnSelectedDateChanged="filterDate_OnChange" />
            <asp:Label ID="lblEndDateFormat" runat="server" />
            <asp:Label ID="lbl_EndDate" runat="server" />
            <asp:CustomValidator ID="CustomValidator_EndDateParam" runat="server" Display="Dynamic" />
            <asp:RequiredFieldValidator ID="RequiredField_EndDate" runat="server" ControlToValidate="pick_EndDate" EnableClientScript="false" ErrorMessage="enter an end date" Display="Dynamic" />
            <asp:CustomValidator ID="CustomValidator_EndDate" runat="server" Display="Dynamic" />
        </p>
        <p>
            <asp:Label ID="col_lbl_go1" runat="server" />
            <asp:Button ID="btn_go1" runat="server" Text="Go" OnClick="goBtn_OnClick" />
        </p>
        <telerik:RadTimeView ID="sharedTimeView" runat="server" Interval="00:30:00" />
        <asp:PlaceHolder ID="sharedCalendarPlaceHolder" runat="server" />
    </fieldset>
    <fieldset id="fld_viewReport" runat="server">
        <legend id="lgn_viewReport" runat="server">View Report</legend>
        <telerik:RadGrid ID="RadGridReport" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="50"
            AllowSorting="true" AllowFilteringByColumn="true"
            OnNeedDataSource="RadGridReport_NeedDataSource" OnItemCommand="RadGridReport_ItemCommand"
            OnGridExporting="RadGridReport_GridExporting" OnPdfExporting="RadGridReport_GridPDFExporting"
            OnPreRender="RadGridReport_PreRender" OnItemCreated="RadGridReport_ItemCreated">
            <ExportSettings IgnorePaging="true" OpenInNewWindow="true" />
            <MasterTableView CommandItemDisplay="Top">
                <CommandItemTemplate>
                    <asp:Label ID="lbl_reportName" runat="server" CssClass="reportName" />
                    <asp:Label ID="lbl_reportStartDate" runat="server" />
                    <asp:Label ID="lbl_reportEndDate" runat="server" />
                    <asp:Label ID="lbl_reportNotes" runat="server" />
                    <asp:LinkButton ID="ExportToPdfButton" runat="server" CommandName="ExportToPdf" Text="PDF" />
                    <asp:LinkButton ID="ExportToExcelButton" runat="server" CommandName="ExportToExcel" Text="Excel" />
                    <asp:LinkButton ID="ExportToWordButton" runat="server" CommandName="ExportToWord" Text="Word" />
                    <asp:LinkButton ID="ExportToCsvButton" runat="server" CommandName="ExportToCsv" Text="CSV" />
                </CommandItemTemplate>
            </MasterTableView>
        </telerik:RadGrid>
    </fieldset>
</asp:Content>
