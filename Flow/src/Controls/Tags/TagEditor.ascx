<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.Tags.TagEditor" %>
<%@ Register Src="~/Controls/Spell/SpellLangMenu.ascx" TagPrefix="flow" TagName="SpellLangMenu" %>
<telerik:RadAjaxManagerProxy ID="AjaxManagerProxy1" runat="server" />
<telerik:RadInputManager ID="RadInputManager1" runat="server" />
<asp:ObjectDataSource ID="DataTypeDataSource" runat="server" />
<asp:ObjectDataSource ID="ModuleDataSource" runat="server" TypeName="Flow.FlowCode.Tag.TagGroupDAO" SelectMethod="GetModuleList">
    <SelectParameters><asp:Parameter Name="includeBlank" Type="Boolean" DefaultValue="true" /></SelectParameters>
</asp:ObjectDataSource>
<flow:SpellLangMenu ID="spellLangMenu" runat="server" />
<telerik:RadSpell ID="spellCheck" runat="server" />
<script type="text/javascript">
    var tagEditorRow = {
        include: function (img, on) {
            var cell = img.parentNode;
            cell.querySelector('input[type=hidden]').value = on ? 'True' : 'False';
            cell.querySelector('.tagIn').style.display = on ? 'none' : '';
            cell.querySelector('.tagOut').style.display = on ? '' : 'none';
        },
        copy: function (el, value) {
            var box = el.parentNode.querySelector('textarea, input[type=text]');
            if (box) box.value = value;
        }
    };
</script>
<telerik:RadGrid ID="RadGrid1" runat="server" AutoGenerateColumns="false" AllowMultiRowEdit="true"
    OnNeedDataSource="RadGrid1_NeedDataSource" OnItemDataBound="RadGrid1_ItemDataBound"
    OnPreRender="RadGrid1_PreRender" OnItemCommand="RadGrid1_ItemCommand">
    <MasterTableView DataKeyNames="Id, TagId, Key, IsKeyEditable" EditMode="InPlace" CommandItemDisplay="Top" NoMasterRecordsText="No dynamic fields.">
        <CommandItemTemplate>
            <b><%= HeaderText %></b>
            <asp:Button ID="btnSaveAll" runat="server" Text="Save" CommandName="UpdateAll" />
            <asp:Button ID="btnCancelAll" runat="server" Text="Cancel" CausesValidation="false" OnClientClick="returnToParent(true); return false;" />
            <telerik:RadComboBox ID="listModules" runat="server" DataSourceID="ModuleDataSource" DataTextField="text" DataValueField="value" />
            <asp:PlaceHolder ID="spellButtonNew" runat="server" />
        </CommandItemTemplate>
        <Columns>
            <telerik:GridTemplateColumn HeaderText="Field" UniqueName="Key">
                <ItemTemplate><asp:Label ID="lblKey" runat="server" Text='<%# Eval("Name") %>' /></ItemTemplate>
                <EditItemTemplate>
                    <asp:Label ID="lblKey" runat="server" Text='<%# Eval("Name") %>' />
                    <asp:TextBox ID="txtKey" runat="server" Text='<%# Bind("Key") %>' />
                </EditItemTemplate>
            </telerik:GridTemplateColumn>
            <telerik:GridTemplateColumn HeaderText="Type" UniqueName="DataType">
                <ItemTemplate><asp:Label ID="lblType" runat="server" Text='<%# Eval("DataTypeName") %>' /></ItemTemplate>
                <EditItemTemplate>
                    <asp:Label ID="lblType" runat="server" Text='<%# Eval("DataTypeName") %>' />
                    <asp:DropDownList ID="listType" runat="server" SelectedValue='<%# Bind("DataType") %>'>
                        <asp:ListItem Value="" Text="" />
                        <asp:ListItem Value="text" Text="Text" />
                        <asp:ListItem Value="number" Text="Number" />
                        <asp:ListItem Value="boolean" Text="Yes/No" />
                        <asp:ListItem Value="logo" Text="Logo" />
                    </asp:DropDownList>
                </EditItemTemplate>
            </telerik:GridTemplateColumn>
            <telerik:GridTemplateColumn HeaderText="Value" UniqueName="Value">
                <ItemTemplate>
                    <asp:Label ID="lblValue" runat="server" />
                    <asp:CheckBox ID="chkValue" runat="server" />
                    <asp:Label ID="txtCnt" runat="server" Visible="false" CssClass="tagCount" Text='<%# Convert.ToString(Eval("Value")).Length %>' />
                </ItemTemplate>
                <EditItemTemplate>
                    <asp:CheckBox ID="chkValue" runat="server" onclick="tagEditorRow.copy(this, this.getElementsByTagName('input')[0].checked ? 'True' : 'False')" />
                    <asp:TextBox ID="txtValue" runat="server" Columns="40" Text='<%# Bind("Value") %>' />
                    <telerik:RadDropDownTree ID="treeList" runat="server" Visible="false" DataFieldID="Id" DataFieldParentID="ParentId" DataTextField="Text" DataValueField="Value"
                        OnNodeDataBound="logoTree_NodeDataBound" onchange="tagEditorRow.copy(this, this.value)" />
                    <asp:Label ID="txtCnt" runat="server" Visible="false" CssClass="tagCount" Text='<%# Convert.ToString(Eval("Value")).Length %>' />
                    <asp:HiddenField ID="hdnIncluded" runat="server" Value='<%# Bind("IsIncluded") %>' />
                    <asp:Image ID="imgIn" runat="server" CssClass="tagIn" ImageUrl="~/images/icons/grey_light.png" AlternateText="excluded" ToolTip="Not included: click to include" onclick="tagEditorRow.include(this, true)" />
                    <asp:Image ID="imgOut" runat="server" CssClass="tagOut" ImageUrl="~/images/icons/green_light.png" AlternateText="included" ToolTip="Included: click to leave out" onclick="tagEditorRow.include(this, false)" />
                </EditItemTemplate>
            </telerik:GridTemplateColumn>
        </Columns>
    </MasterTableView>
</telerik:RadGrid>
