<%@ Application Codebehind="Global.asax.cs" Inherits="FacebookLeadAdsWebhooks.WebApiApplication" Language="C#" %>
