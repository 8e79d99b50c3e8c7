<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.businessframe.AuditBus" %>
<html>
<head><meta charset="utf-8" /><title>校审办理</title><script src="/workflow/workflow.js"></script></head>
<body>
<div id="FlowGraph"><%= FlowGraphHtml %></div>
<input type="hidden" id="StartTaskId" value="<%= startTaskId %>" /><input type="hidden" id="AuditFlowDId" value="<%= AuditFlowDId %>" />
<div id="Buttons"><%= buttonStrong %><%= buttonWeak %></div>
</body>
</html>
