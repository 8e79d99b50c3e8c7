<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.WfAuditForm" %>
<html>
<head><meta charset="utf-8" /><title>加载业务表单</title></head>
<body>
</body>
</html>
