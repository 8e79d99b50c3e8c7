<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.consign.ConsignBeforeEdit" %>
<html>
<head><meta charset="utf-8" /><title>预先委托</title></head>
<body>
<a href="../customformflowdefine/WfSelect.aspx<%= _paramCond %>">选择流程</a>
</body>
</html>
