<%@ WebService Language="C#" Class="WebService.DemoService" %>
