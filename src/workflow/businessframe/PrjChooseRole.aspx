<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.businessframe.PrjChooseRole" %>
<html>
<head><meta charset="utf-8" /><title>选择角色</title></head>
<body>
</body>
</html>
