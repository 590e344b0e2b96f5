/*
 * Wraps the Alipay SDK responses for pay, precreate, query and refund calls and turns each into a
 * ResultEnum. Each wrapper holds one response object, and its Status property reads that object on
 * every access, with nothing cached, so setting a new response changes the status at once. The
 * four mappings match: a missing response or code "20000" gives UNKNOWN, code "10000" gives
 * SUCCESS, and any other code gives FAILED. Query alone also checks the trade state before it
 * reports SUCCESS.
 */
using Aop.Api.Response;
using System;
using System.Xml.Serialization;

namespace BELVADEX.Caller.WorkerApi.Models.Pay.Alipay
{
    public class AlipayPayResult
    {
        public AlipayTradePayResponse response { set; get; }

        public ResultEnum Status
        {
            get
            {
                if (response!=null)
                {
                    if (response.Code == "10000")
                    {
                        return ResultEnum.SUCCESS;
                    }
                    else if (response.Code == "20000")
                    {
                        return ResultEnum.UNKNOWN;
                    }
                    else
                        return ResultEnum.FAILED;
                }
                else
                {
                    // A wrapper whose response has not been set reports UNKNOWN, the same as code
                    // "20000", and not FAILED.
                    return ResultEnum.UNKNOWN;
                }
            }
        }
    }

    public class AlipayPrecreateResult
    {
        public AlipayTradePrecreateResponse response { set; get; }

        public ResultEnum Status
        {
            get
            {
                if (response != null)
                {
                    if (response.Code == "10000")
                    {
                        return ResultEnum.SUCCESS;
                    }
                    else if (response.Code == "20000")
                    {
                        return ResultEnum.UNKNOWN;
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


    public class AlipayQueryResult
    {
        public AlipayTradeQueryResponse response { set; get; }

        public ResultEnum Status
        {
            get
            {                
                if (response != null)
                {                    
                    // Code "10000" alone is not enough here. A query with code "10000" and trade
                    // status "WAIT_BUYER_PAY" fails this test, is not "20000" either, and so ends
                    // as FAILED.
                    if (response.Code == "10000"&&(response.TradeStatus.Equals("TRADE_SUCCESS")|| response.TradeStatus.Equals("TRADE_FINISHED")))
                    {
                        return ResultEnum.SUCCESS;
                    }
                    else if (response.Code == "20000")
                    {
                        return ResultEnum.UNKNOWN;
                    }else
                        return ResultEnum.FAILED;
                }
                else
                {
                    return ResultEnum.UNKNOWN;
                }
            }
        }       
    }

    public class AlipayRefundResult
    {
        public AlipayTradeRefundResponse response { set; get; }
        public ResultEnum Status
        {
            get
            {
                if (response != null)
                {                    
                    if (response.Code == "10000")
                    {
                        return ResultEnum.SUCCESS;
                    }
                    else if (response.Code == "20000")
                    {
                        return ResultEnum.UNKNOWN;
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

    /// <summary>
    /// Carries the provider pid under the snake_case name it uses when serialized.
    /// </summary>
    public class ExtendParams
    {
        /// <summary>
        /// 借用系统商的pid
        /// </summary>
        public string sys_service_provider_id { set; get; }
    }
}
