<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.consign.WorklistSelect" %>
<html>
<head><meta charset="utf-8" /><title>选择工作项</title></head>
<body>
</body>
</html>
