<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.businessframe.FlowDetailInfo" %>
<html>
<head><meta charset="utf-8" /><title>办理详情</title></head>
<body>
</body>
</html>
