<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.businessframe.TaskAdvice" %>
<html>
<head><meta charset="utf-8" /><title>办理意见</title></head>
<body>
</body>
</html>
