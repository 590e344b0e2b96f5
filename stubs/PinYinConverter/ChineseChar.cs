// Stand-in for Microsoft.International.Converters.PinYinConverter (ChnCharInfo, Visual Studio International Pack):
// ChineseChar(char).Pinyins and ChineseChar.IsValidChar over a small table of common characters
// (readings in upper case with the tone digit, 5 = neutral tone, ü written V; first reading first).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.International.Converters.PinYinConverter
{
    public class ChineseChar
    {
        private const string Data =
            "阿A1,E1 爱AI4 安AN1 八BA1 白BAI2 百BAI3 搬BAN1 保BAO3 北BEI3 本BEN3 比BI3 边BIAN1 便BIAN4,PIAN2 不BU4 部BU4 " +
            "才CAI2 菜CAI4 曹CAO2 长CHANG2,ZHANG3 场CHANG3,CHANG2 车CHE1,JU1 陈CHEN2 成CHENG2 城CHENG2 充CHONG1 出CHU1 川CHUAN1 " +
            "春CHUN1 村CUN1 从CONG2 大DA4,DAI4 单DAN1,SHAN4,CHAN2 到DAO4 道DAO4 的DE5,DI2,DI4 登DENG1 邓DENG4 地DI4,DE5 点DIAN3 " +
            "电DIAN4 调TIAO2,DIAO4 订DING4 东DONG1 都DOU1,DU1 对DUI4 多DUO1 儿ER2 二ER4 发FA1,FA4 饭FAN4 方FANG1 房FANG2 放FANG4 " +
            "费FEI4 分FEN1,FEN4 冯FENG2 服FU2,FU4 付FU4 傅FU4 高GAO1 个GE4 工GONG1 公GONG1 广GUANG3 贵GUI4 郭GUO1 国GUO2 " +
            "过GUO4,GUO1 海HAI3 韩HAN2 汉HAN4 杭HANG2 好HAO3,HAO4 号HAO4,HAO2 和HE2,HE4,HUO2,HUO4,HU2 何HE2 河HE2 黑HEI1 红HONG2 " +
            "后HOU4 胡HU2 湖HU2 户HU4 华HUA2,HUA4 话HUA4 黄HUANG2 回HUI2 会HUI4,KUAI4 机JI1 家JIA1 价JIA4,JIE4 间JIAN1,JIAN4 " +
            "建JIAN4 江JIANG1 洁JIE2 街JIE1 金JIN1 津JIN1 京JING1 九JIU3 就JIU4 开KAI1 看KAN4,KAN1 空KONG1,KONG4 口KOU3 客KE4 " +
            "快KUAI4 款KUAN3 来LAI2 老LAO3 了LE5,LIAO3 李LI3 里LI3 梁LIANG2 两LIANG3 林LIN2 刘LIU2 六LIU4 龙LONG2 楼LOU2 路LU4 " +
            "录LU4 罗LUO2 吗MA5,MA3 马MA3 码MA3 买MAI3 卖MAI4 么ME5,YAO1,MO2 们MEN5 门MEN2 米MI3 民MIN2 名MING2 明MING2 南NAN2 " +
            "你NI3 年NIAN2 宁NING2,NING4 女NV3 朋PENG2 平PING2 评PING2 七QI1 起QI3 钱QIAN2 青QING1 清QING1 庆QING4 请QING3 " +
            "区QU1,OU1 去QU4 人REN2 日RI4 三SAN1 沙SHA1 山SHAN1 商SHANG1 上SHANG4,SHANG3 少SHAO3,SHAO4 深SHEN1 沈SHEN3 生SHENG1 " +
            "省SHENG3,XING3 师SHI1 十SHI2 时SHI2 市SHI4 室SHI4 是SHI4 手SHOU3 水SHUI3 四SI4 宋SONG4 送SONG4 苏SU1 孙SUN1 他TA1 " +
            "她TA1 台TAI2,TAI1 唐TANG2 天TIAN1 田TIAN2 听TING1 退TUI4 王WANG2,WANG4 维WEI2 文WEN2 我WO3 吴WU2 五WU3 武WU3 " +
            "西XI1 洗XI3 下XIA4 厦XIA4,SHA4 先XIAN1 县XIAN4 乡XIANG1 萧XIAO1 小XIAO3 谢XIE4 新XIN1 星XING1 修XIU1 徐XU2 许XU3 " +
            "学XUE2 验YAN4 阳YANG2 杨YANG2 要YAO4,YAO1 也YE3 一YI1 以YI3 用YONG4 有YOU3 雨YU3 元YUAN2 月YUE4 云YUN2 在ZAI4 " +
            "张ZHANG1 找ZHAO3 赵ZHAO4 这ZHE4,ZHEI4 圳ZHEN4 证ZHENG4 郑ZHENG4 支ZHI1 值ZHI2 中ZHONG1,ZHONG4 重ZHONG4,CHONG2 " +
            "州ZHOU1 周ZHOU1 朱ZHU1 主ZHU3 住ZHU4 子ZI3,ZI5 字ZI4 走ZOU3 最ZUI4 作ZUO4,ZUO1 做ZUO4";

        private static readonly Dictionary<char, string[]> table = Data.Split(' ')
            .ToDictionary(e => e[0], e => e.Substring(1).Split(','));

        public ChineseChar(char ch)
        {
            // Only the few hundred characters in this table are known here, whereas the real
            // converter covers thousands, so any other character throws here.
            if (!table.TryGetValue(ch, out string[] pinyins))
                throw new NotSupportedException("Character is not supported: " + ch);
            ChineseCharacter = ch;
            Pinyins = new ReadOnlyCollection<string>(pinyins);
        }

        public char ChineseCharacter { get; }

        public ReadOnlyCollection<string> Pinyins { get; }

        public static bool IsValidChar(char ch)
        {
            // Gives false for every character missing from the small table, including many that
            // the real converter knows.
            return table.ContainsKey(ch);
        }
    }
}
