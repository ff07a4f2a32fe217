<%@ WebHandler Language="C#" Class="Flow.GetProgramSchedule_ashx" %>
