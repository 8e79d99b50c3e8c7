<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.consign.ConsignBeforeList" %>
<html>
<head><meta charset="utf-8" /><title>预先委托列表</title></head>
<body>
</body>
</html>
