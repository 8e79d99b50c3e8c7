<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.customformflowdefine.WfRouteSetting" %>
<html>
<head><meta charset="utf-8" /><title>流向设置</title></head>
<body>
</body>
</html>
