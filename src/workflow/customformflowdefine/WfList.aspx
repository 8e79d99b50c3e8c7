<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.customformflowdefine.WfList" %>
<html>
<head><meta charset="utf-8" /><title>流程定义</title></head>
<body>
</body>
</html>
