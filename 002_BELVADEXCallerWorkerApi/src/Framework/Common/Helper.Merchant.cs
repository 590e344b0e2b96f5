/*
 * Gives the partial Helper a factory method that opens a new SPTRANSACTION for direct table
 * writes.
 */
using BELVADEX.Caller.Data;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    public partial class Helper
    {
        /// <summary>
        /// 开始一个直接写表的事务
        /// </summary>
        public SPTRANSACTION Begin()
        {
            return new SPTRANSACTION();
        }
    }
}
