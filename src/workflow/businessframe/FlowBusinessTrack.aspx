<%@ Page Language="C#" AutoEventWireup="false" Inherits="workflow.businessframe.FlowBusinessTrack" %>
<html>
<head><meta charset="utf-8" /><title>流程业务跟踪</title><script src="/workflow/workflow.js"></script></head>
<body>
<div id="DetailTable"><%= DetailTableHTML %></div>
</body>
</html>
