<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.WfFlowChart" %>
<html>
<head><meta charset="utf-8" /><title>流程图</title></head>
<body>
</body>
</html>
