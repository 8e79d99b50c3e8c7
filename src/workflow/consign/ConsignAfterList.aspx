<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.consign.ConsignAfterList" %>
<html>
<head><meta charset="utf-8" /><title>已委托工作</title></head>
<body>
</body>
</html>
