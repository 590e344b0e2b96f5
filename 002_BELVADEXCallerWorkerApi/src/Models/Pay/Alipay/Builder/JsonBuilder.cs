/*
 * Base for request content objects: BuildJson serializes the concrete subclass through
 * JsonUtility, and each subclass supplies Validate.
 */
using System;
using BELVADEX.Caller.Framework.Json;

namespace BELVADEX.Caller.WorkerApi.Models.Pay.Alipay.Builder
{
    public abstract class JsonBuilder
    {
        public string BuildJson()
        {
            try
            {
                return JsonUtility.Instance.ToJsonString(this);                
            }
            catch (Exception ex) { throw new Exception("JsonUtility.ToJsonString(): " + ex.Message); }           
        }

        public abstract bool Validate();        
    }
}
