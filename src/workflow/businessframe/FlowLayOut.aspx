<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.businessframe.FlowLayOut" %>
<html>
<head><meta charset="utf-8" /><title>流程图</title></head>
<body>
<form runat="server"><asp:TextBox id="TextBox1" runat="server" /></form>
</body>
</html>
