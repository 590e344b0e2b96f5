<%@ Application Codebehind="WebApiApplication.cs" Inherits="BELVADEX.Caller.WorkerApi.WebApiApplication" Language="C#" %>
