<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.WfAuditAutoForm" %>
<html>
<head><meta charset="utf-8" /><title>选择表单</title></head>
<body>
</body>
</html>
