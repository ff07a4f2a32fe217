<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.Spell.SpellLangMenu" %>
<asp:DropDownList ID="listLanguage" runat="server" AutoPostBack="true" OnSelectedIndexChanged="listLanguage_SelectedIndexChanged" />
