<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.businessframe.FlowTraceList" %>
<html>
<head><meta charset="utf-8" /><title>流程跟踪</title><script src="/workflow/workflow.js"></script></head>
<body>
<form runat="server"><asp:Button id="Button1" runat="server" Text="流程图" /></form>
<div id="DetailTable"><%= DetailTableHTML %></div>
</body>
</html>
