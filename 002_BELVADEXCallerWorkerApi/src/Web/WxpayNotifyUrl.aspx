<%@ Page Language="C#" AutoEventWireup="true" Inherits="BELVADEX.Caller.WorkerApi.Web.WxpayNotifyUrl" %>
<form id="form1" runat="server"></form>
