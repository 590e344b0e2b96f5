/*
 * Reads [Description] text from enum values and turns an enum type into a list of integer value
 * and text pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BELVADEX.Caller.Framework.Utils
{
    /// <summary>
    /// 枚举帮助类
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 取枚举值的 [Description]，没有时取名称
        /// </summary>
        public static string GetDescriptionFromEnumValue(this Enum value)
        {
            // ToString gives the constant's name. An undefined value such as (GenderEnum)7 yields
            // "7", so GetField returns null and the method falls back to "7".
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// 枚举转成 值-描述 列表
        /// </summary>
        public static List<KVP<int, string>> EnumToList<T>()
        {
            // T must be an enum type, otherwise Enum.GetValues throws; each value is converted to
            // int for the key.
            return Enum.GetValues(typeof(T)).Cast<Enum>()
                .Select(e => new KVP<int, string>(Convert.ToInt32(e), e.GetDescriptionFromEnumValue()))
                .ToList();
        }

        public class KVP<TKey, TValue>
        {
            public KVP(TKey key, TValue value)
            {
                Key = key;
                Value = value;
            }

            public TKey Key { get; set; }

            public TValue Value { get; set; }
        }
    }
}
