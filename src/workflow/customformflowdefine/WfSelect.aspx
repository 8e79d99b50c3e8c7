<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.customformflowdefine.WfSelect" %>
<html>
<head><meta charset="utf-8" /><title>选择流程</title></head>
<body>
<input type="hidden" id="Mode" value="<%= Server.HtmlEncode(_mode) %>" />
</body>
</html>
