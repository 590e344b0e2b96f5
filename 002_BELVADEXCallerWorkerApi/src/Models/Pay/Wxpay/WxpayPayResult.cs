/*
 * Maps a WeChat Pay response to a ResultEnum. Only a null response gives UNKNOWN; any response
 * that is present is either SUCCESS or FAILED.
 */
using System.Web;
using BELVADEX.Caller.WorkerApi.Models.Pay.Alipay;

namespace BELVADEX.Caller.WorkerApi.Models.Pay.Wxpay
{
    public class WxpayPayResult{
        public  BELVADEX.Caller.WorkerApi.Common.Wxpay.lib.WxPayData response { set; get; }
        public ResultEnum Status
        {
            get
            {                
                if (response!=null)
                {
                    // Both flags must equal "SUCCESS". A return_code of "SUCCESS" with a
                    // result_code of "FAIL" still gives FAILED.
                    if (response.GetValue("return_code").ToString() == "SUCCESS" && response.GetValue("result_code").ToString() == "SUCCESS")
                    {
                        return ResultEnum.SUCCESS;
                    }
                    else
                        return ResultEnum.FAILED;
                }
                else
                {
                    return ResultEnum.UNKNOWN;
                }
            }
        }
    }
}
