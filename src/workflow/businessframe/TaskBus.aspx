<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.businessframe.TaskBus" %>
<html>
<head><meta charset="utf-8" /><title>任务办理</title><script src="/workflow/workflow.js"></script></head>
<body>
<span id="title" runat="server"></span>
<div id="Buttons"><%= buttonStrong %></div>
<iframe id="FormFrame" runat="server"></iframe>
</body>
</html>
