<%@ WebHandler Language="C#" Class="Flow.GetResourceImage" %>
