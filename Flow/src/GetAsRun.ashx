<%@ WebHandler Language="C#" Class="Flow.GetAsRun_ashx" %>
