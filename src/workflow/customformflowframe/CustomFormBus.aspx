<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.customformflowframe.CustomFormBus" %>
<html>
<head><meta charset="utf-8" /><title>表单办理</title><script src="/workflow/workflow.js"></script></head>
<body>
<span id="title" runat="server"></span>
<div id="Buttons"><%= buttonStrong %><%= buttonWeak %></div>
<iframe id="FormFrame" runat="server"></iframe>
</body>
</html>
