/*
 * Each load of this page wraps the page in a ResultNotify and runs its ProcessNotify, doing
 * nothing else.
 */
using System;
using BELVADEX.Caller.WorkerApi.Common.Wxpay;

namespace BELVADEX.Caller.WorkerApi.Web
{
    public class WxpayNotifyUrl : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            new ResultNotify(this).ProcessNotify();//回调接口
        }
    }
}
