<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.customformflowdefine.WfBasic" %>
<html>
<head><meta charset="utf-8" /><title>流程基本信息</title></head>
<body>
</body>
</html>
