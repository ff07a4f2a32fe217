<%@ Application Language="C#" Inherits="Flow.Global" %>
