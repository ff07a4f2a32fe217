<%@ Control Language="C#" AutoEventWireup="true" Inherits="Flow.Controls.WarnWhenCapsLockIsOn" %>
<span class="warnCapsLock" style="display:none;">caps lock is on</span>
