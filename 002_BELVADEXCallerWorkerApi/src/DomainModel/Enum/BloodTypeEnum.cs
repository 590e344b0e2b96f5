/*
 * Defines blood type and education level enums, both numbered from 1 with no zero member.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 血型
    /// </summary>
    public enum BloodTypeEnum
    {
        [Description("A型")]
        A = 1,
        [Description("B型")]
        B = 2,
        [Description("AB型")]
        AB = 3,
        [Description("O型")]
        O = 4,
        [Description("其他")]
        Other = 5,
    }

    /// <summary>
    /// 学历
    /// </summary>
    public enum EducationBackgroundEnum
    {
        [Description("小学")]
        PrimarySchool = 1,
        [Description("初中")]
        JuniorHighSchool = 2,
        [Description("高中")]
        SeniorHighSchool = 3,
        [Description("中专")]
        TechnicalSecondarySchool = 4,
        [Description("大专")]
        JuniorCollege = 5,
        /// <summary>
        /// Levels rise with value, so value &gt;= Bachelor selects Bachelor, Master and Doctor (6,
        /// 7 and 8).
        /// </summary>
        [Description("本科")]
        Bachelor = 6,
        [Description("硕士")]
        Master = 7,
        [Description("博士")]
        Doctor = 8,
    }
}
