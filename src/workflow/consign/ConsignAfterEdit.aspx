<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.consign.ConsignAfterEdit" %>
<html>
<head><meta charset="utf-8" /><title>委托</title></head>
<body>
<a href="WorklistSelect.aspx<%= _condition %>">选择工作项</a>
</body>
</html>
