/*
 * Reply to a mask-number apply call. Every field in the nested resp object is a string, including
 * statusCode, maskNumber and validTime, so numeric values arrive unparsed.
 */
namespace BELVADEX.Caller.Framework.Caller
{
    public class MaskNumberApplyResponse
    {
        public Resp resp { get; set; }
    }

    public class Resp
    {
        public string statusCode { get; set; }
        public string dateCreated { get; set; }
        public string represent { get; set; }
        public string realNumA { get; set; }
        public string realNumB { get; set; }
        public string maskNumber { get; set; }
        public string areaCode { get; set; }
        public string validTime { get; set; }
        public string needRecord { get; set; }
    }

}
