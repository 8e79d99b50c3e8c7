<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.customformflowdefine.WfTaskSetting" %>
<html>
<head><meta charset="utf-8" /><title>任务设置</title></head>
<body>
</body>
</html>
