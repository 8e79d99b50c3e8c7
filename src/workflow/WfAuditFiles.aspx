<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.WfAuditFiles" %>
<html>
<head><meta charset="utf-8" /><title>加载办理版式文件</title></head>
<body>
</body>
</html>
