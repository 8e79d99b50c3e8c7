<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.customformflowdefine.WfFlowSetting" %>
<html>
<head><meta charset="utf-8" /><title>流程设置</title></head>
<body>
</body>
</html>
