<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.Flow_ChannelSelector" %>
<asp:DropDownList ID="drp_channel" runat="server" AutoPostBack="true" OnSelectedIndexChanged="drp_channel_channelChange" />
