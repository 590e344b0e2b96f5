/*
 * Carries one complaint record: a list of complaint contents plus reason, amount and status, all
 * kept as strings.
 */
using System.Collections.Generic;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Order
{
    public class ComplaintRecordResponse
    {
        public List<string> ComplainContents { get; set; }
        public string SupplementarReason { get; set; }
        public string PunishAmount { get; set; }
        public string ApplicationFormsStatus { get; set; }
    }
}
