<%@ Application Inherits="workflow.Global" Language="C#" %>
