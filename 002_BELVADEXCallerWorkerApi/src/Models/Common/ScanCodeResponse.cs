
/*
 * Reports the pay status and pay message after a QR code scan.
 */
namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 二维码扫描返回
    /// </summary>
    public class ScanCodeResponse
    {
        public string PayStatus { get; set; }
        public string PayMessage { get; set; }
    }
}
