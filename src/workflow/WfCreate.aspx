<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.WfCreate" %>
<html>
<head><meta charset="utf-8" /><title>创建工作项</title></head>
<body>
</body>
</html>
