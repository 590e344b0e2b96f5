<%@ Page Language="C#" AutoEventWireup="true" Inherits="BELVADEX.Caller.WorkerApi.Web.AlipayNotifyUrl" %>
