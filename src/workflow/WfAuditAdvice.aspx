<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.WfAuditAdvice" %>
<html>
<head><meta charset="utf-8" /><title>审批意见</title></head>
<body>
</body>
</html>
