<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.fileflowframe.FileBus" %>
<html>
<head><meta charset="utf-8" /><title>文件办理</title><script src="/workflow/workflow.js"></script></head>
<body>
<span id="title" runat="server"></span>
<div id="Buttons"><%= buttonStrong %></div>
</body>
</html>
