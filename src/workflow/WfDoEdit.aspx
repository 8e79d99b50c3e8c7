<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.WfDoEdit" %>
<html>
<head><meta charset="utf-8" /><title>编辑办理表单</title></head>
<body>
</body>
</html>
