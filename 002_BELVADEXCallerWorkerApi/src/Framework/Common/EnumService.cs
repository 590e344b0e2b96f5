/*
 * Converts the blood type and education enums into lists of string key and text pairs, marking the
 * shared meta as success; the two methods differ only in the enum read.
 */
using DomainModel.Enum;
using System.Collections.Generic;
using WebApiCommon;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Framework.Common {
    public class EnumService {
        public object GetBloodTypeEnum(object acceptform, ref Meta meta) {
            List<EnumHelper.KVP<int, string>> bloodTypeList = EnumHelper.EnumToList<BloodTypeEnum>();
            List<EnumHelper.KVP<string, string>> list = new List<EnumHelper.KVP<string, string>>();
            // Each numeric key becomes its string form, so key 3 is returned as "3"; the text is
            // kept.
            foreach (EnumHelper.KVP<int, string> entity in bloodTypeList) {
                list.Add(new EnumHelper.KVP<string, string>(entity.Key.ToString(), entity.Value.ToString()));
            }
            // Success is set unconditionally once the list is built; the caller reads code and
            // message through the ref meta.
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            return list;
        }
        public object GetEducationEnum(object acceptform, ref Meta meta)
        {
            List<EnumHelper.KVP<int, string>> educations = EnumHelper.EnumToList<EducationBackgroundEnum>();


            List<EnumHelper.KVP<string, string>> list = new List<EnumHelper.KVP<string,string>>();
            foreach (EnumHelper.KVP<int, string> entity in educations)
            {
                // Same key conversion as for blood types, kept in EnumToList order.
                list.Add(new EnumHelper.KVP<string, string>(entity.Key.ToString(), entity.Value.ToString()));
            } 

            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);

            return list;
        }
    }

}
