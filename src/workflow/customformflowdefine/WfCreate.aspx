<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.customformflowdefine.WfCreate" %>
<html>
<head><meta charset="utf-8" /><title>创建流程</title></head>
<body>
</body>
</html>
