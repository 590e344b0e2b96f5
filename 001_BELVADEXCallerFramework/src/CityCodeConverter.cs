/*
 * Maps a Chinese city or region name to a fixed six-digit code string through one exact-match
 * switch, with no other state or calls. A name that is not listed, including null, gives an empty
 * string rather than an error, so callers must test for "" themselves.
 */
namespace BELVADEX.Caller.Framework
{
    public class CityCodeConverter
    {
        /// <summary>
        /// Input must equal a case label exactly, because a string switch compares with ordinal
        /// equality. Surrounding spaces or another written form stop a match, so "北京 " with a
        /// trailing space returns "".
        /// </summary>
        public static string ToCode(string City)
        {
            // Starting from "" is what makes every unmatched name return empty. A null switch
            // value matches no case label here, so null also returns "".
            string result = "";
            // C# rejects a repeated case label, so each name here maps to exactly one code.
            switch (City)
            {
                // Example: "北京" sets "110100", and the break jumps straight to the return at the
                // end.
                case "北京": result = "110100"; break;
                case "天津": result = "120100"; break;
                case "石家庄": result = "130101"; break;
                case "唐山": result = "130201"; break;
                case "秦皇岛": result = "130301"; break;
                case "张家口": result = "130701"; break;
                case "承德": result = "130801"; break;
                case "廊坊": result = "131001"; break;
                case "邯郸": result = "130401"; break;
                case "邢台": result = "130501"; break;
                case "保定": result = "130601"; break;
                case "沧州": result = "130901"; break;
                case "衡水": result = "133001"; break;
                case "太原": result = "140101"; break;
                case "大同": result = "140201"; break;
                case "阳泉": result = "140301"; break;
                case "晋城": result = "140501"; break;
                case "朔州": result = "140601"; break;
                case "忻州": result = "142201"; break;
                case "离石": result = "142331"; break;
                case "榆次": result = "142401"; break;
                case "临汾": result = "142601"; break;
                case "运城": result = "142701"; break;
                case "长治": result = "140401"; break;
                case "呼和浩特": result = "150101"; break;
                case "包头": result = "150201"; break;
                case "乌海": result = "150301"; break;
                case "集宁": result = "152601"; break;
                case "巴彦浩特": result = "152701"; break;
                case "临河": result = "152801"; break;
                case "鄂尔多斯": result = "152921"; break;
                case "赤峰": result = "150401"; break;
                case "通辽": result = "152301"; break;
                case "锡林浩特": result = "152502"; break;
                case "海拉尔": result = "152101"; break;
                case "乌兰浩特": result = "152201"; break;
                case "沈阳": result = "210101"; break;
                case "大连": result = "210201"; break;
                case "鞍山": result = "210301"; break;
                case "抚顺": result = "210401"; break;
                case "本溪": result = "210501"; break;
                case "锦州": result = "210701"; break;
                case "营口": result = "210801"; break;
                case "阜新": result = "210901"; break;
                case "辽阳": result = "211001"; break;
                case "盘锦": result = "211101"; break;
                case "铁岭": result = "211201"; break;
                case "朝阳": result = "211301"; break;
                case "葫芦岛": result = "211401"; break;
                case "丹东": result = "210601"; break;
                case "长春": result = "220101"; break;
                case "吉林": result = "220201"; break;
                case "四平": result = "220301"; break;
                case "辽源": result = "220401"; break;
                case "松原": result = "220601"; break;
                case "白城": result = "222301"; break;
                case "延边": result = "222401"; break;
                case "通化": result = "220501"; break;
                case "哈尔滨": result = "230101"; break;
                case "鸡西": result = "230301"; break;
                case "鹤岗": result = "230401"; break;
                case "双鸭山": result = "230501"; break;
                case "伊春": result = "230701"; break;
                case "佳木斯": result = "230801"; break;
                case "七台河": result = "230901"; break;
                case "牡丹江": result = "231001"; break;
                case "绥化": result = "232301"; break;
                case "齐齐哈尔": result = "230201"; break;
                case "大庆": result = "230601"; break;
                case "黑河": result = "232601"; break;
                case "大兴安岭": result = "232700"; break;
                // Codes are kept as strings, so they come back exactly as written, with any
                // trailing zeros intact. Compare them as text rather than relying on a numeric
                // form.
                case "上海": result = "310100"; break;
                case "南京": result = "320101"; break;
                case "无锡": result = "320201"; break;
                case "徐州": result = "320301"; break;
                case "常州": result = "320401"; break;
                case "苏州": result = "320501"; break;
                case "南通": result = "320600"; break;
                case "连云港": result = "320701"; break;
                case "淮阴": result = "320801"; break;
                case "盐城": result = "320901"; break;
                case "扬州": result = "321001"; break;
                case "镇江": result = "321101"; break;
                case "泰州": result = "321102"; break;
                case "宿迁": result = "321103"; break;
                case "杭州": result = "330101"; break;
                case "宁波": result = "330201"; break;
                case "温州": result = "330301"; break;
                case "嘉兴": result = "330401"; break;
                case "湖州": result = "330501"; break;
                case "绍兴": result = "330601"; break;
                case "金华": result = "330701"; break;
                case "衢州": result = "330801"; break;
                case "舟山": result = "330901"; break;
                case "丽水": result = "332501"; break;
                case "台州": result = "332602"; break;
                case "合肥": result = "340101"; break;
                case "芜湖": result = "340201"; break;
                case "蚌埠": result = "340301"; break;
                case "淮南": result = "340401"; break;
                case "马鞍山": result = "340501"; break;
                case "淮北": result = "340601"; break;
                case "铜陵": result = "340701"; break;
                case "安庆": result = "340801"; break;
                // This label carries the 市 suffix, so "黄山市" matches while plain "黄山" returns "".
                case "黄山市": result = "341001"; break;
                case "阜阳": result = "342101"; break;
                case "宿州": result = "342201"; break;
                case "滁州": result = "342301"; break;
                case "六安": result = "342401"; break;
                case "宣城": result = "342501"; break;
                case "巢湖": result = "342601"; break;
                case "池州": result = "342901"; break;
                case "福州": result = "350101"; break;
                case "厦门": result = "350201"; break;
                case "莆田": result = "350301"; break;
                case "三明": result = "350401"; break;
                case "泉州": result = "350501"; break;
                case "漳州": result = "350601"; break;
                case "南平": result = "352101"; break;
                case "宁德": result = "352201"; break;
                case "龙岩": result = "352601"; break;
                case "陇南": result = "352602"; break;
                case "庆阳": result = "352603"; break;
                case "南昌": result = "360101"; break;
                case "景德镇": result = "360201"; break;
                case "赣州": result = "362101"; break;
                case "萍乡": result = "360301"; break;
                case "九江": result = "360401"; break;
                case "新余": result = "360501"; break;
                case "鹰潭": result = "360601"; break;
                case "宜春": result = "362201"; break;
                case "上饶": result = "362301"; break;
                case "吉安": result = "362401"; break;
                case "济南": result = "370101"; break;
                case "青岛": result = "370201"; break;
                case "淄博": result = "370301"; break;
                case "枣庄": result = "370401"; break;
                case "东营": result = "370501"; break;
                case "烟台": result = "370601"; break;
                case "潍坊": result = "370701"; break;
                case "济宁": result = "370801"; break;
                case "泰安": result = "370901"; break;
                case "威海": result = "371001"; break;
                case "日照": result = "371100"; break;
                case "滨州": result = "372301"; break;
                case "德州": result = "372401"; break;
                case "聊城": result = "372501"; break;
                case "临沂": result = "372801"; break;
                case "菏泽": result = "372901"; break;
                case "莱芜": result = "372902"; break;
                case "郑州": result = "410101"; break;
                case "开封": result = "410201"; break;
                case "洛阳": result = "410301"; break;
                case "平顶山": result = "410401"; break;
                case "安阳": result = "410501"; break;
                case "鹤壁": result = "410601"; break;
                case "新乡": result = "410701"; break;
                case "焦作": result = "410801"; break;
                case "濮阳": result = "410901"; break;
                case "许昌": result = "411001"; break;
                case "漯河": result = "411101"; break;
                case "三门峡": result = "411201"; break;
                case "商丘": result = "412301"; break;
                case "周口": result = "412701"; break;
                case "驻马店": result = "412801"; break;
                case "南阳": result = "412901"; break;
                case "信阳": result = "413001"; break;
                case "武汉": result = "420101"; break;
                case "黄石": result = "420201"; break;
                case "十堰": result = "420301"; break;
                case "随州": result = "420400"; break;
                case "宜昌": result = "420501"; break;
                case "襄樊": result = "420601"; break;
                case "鄂州": result = "420701"; break;
                case "荆门": result = "420801"; break;
                case "黄冈": result = "422103"; break;
                case "孝感": result = "422201"; break;
                case "咸宁": result = "422301"; break;
                case "荆州": result = "422421"; break;
                case "恩施": result = "422801"; break;
                case "长沙": result = "430101"; break;
                case "衡阳": result = "430401"; break;
                case "邵阳": result = "430501"; break;
                case "郴州": result = "432801"; break;
                case "永州": result = "432901"; break;
                case "韶山": result = "430801"; break;
                case "张家界": result = "430802"; break;
                case "怀化": result = "433001"; break;
                case "吉首": result = "433101"; break;
                case "株洲": result = "430201"; break;
                case "湘潭": result = "430301"; break;
                case "岳阳": result = "430601"; break;
                case "常德": result = "430701"; break;
                case "益阳": result = "432301"; break;
                case "娄底": result = "432501"; break;
                case "广州": result = "440101"; break;
                case "佛山": result = "440601"; break;
                case "深圳": result = "440301"; break;
                case "汕尾": result = "441501"; break;
                case "惠州": result = "441301"; break;
                case "河源": result = "441601"; break;
                case "清远": result = "441801"; break;
                case "东莞": result = "441901"; break;
                case "珠海": result = "440401"; break;
                case "江门": result = "440701"; break;
                case "肇庆": result = "441201"; break;
                case "中山": result = "442001"; break;
                case "湛江": result = "440801"; break;
                case "茂名": result = "440901"; break;
                case "韶关": result = "440201"; break;
                case "汕头": result = "440501"; break;
                case "梅州": result = "441401"; break;
                case "阳江": result = "441701"; break;
                case "潮州": result = "441702"; break;
                case "顺德": result = "441703"; break;
                case "揭阳": result = "441704"; break;
                case "云浮": result = "441705"; break;
                case "南宁": result = "450101"; break;
                case "梧州": result = "450401"; break;
                case "玉林": result = "452501"; break;
                case "桂林": result = "450301"; break;
                case "百色": result = "452601"; break;
                case "河池": result = "452701"; break;
                case "钦州": result = "452802"; break;
                case "柳州": result = "450201"; break;
                case "北海": result = "450501"; break;
                case "防城港": result = "450502"; break;
                case "贵港": result = "450503"; break;
                case "贺州": result = "450504"; break;
                case "海口": result = "460100"; break;
                case "三亚": result = "460200"; break;
                case "西沙群岛": result = "460300"; break;
                case "成都": result = "510101"; break;
                case "眉山": result = "513321"; break;
                case "雅安": result = "513101"; break;
                // The label is written with 嵋, and only that exact spelling matches.
                case "峨嵋山": result = "513229"; break;
                case "自贡": result = "510301"; break;

                // From here the cases are laid out in blocks separated by blank lines, and the
                // codes in each block share leading digits. The grouping is only layout, since the
                // switch matches on the name alone.
                case "重庆": result = "500100"; break;
                case "万州": result = "500102"; break;
                case "涪陵": result = "500103"; break;
                case "南充": result = "512901"; break;
                case "泸州": result = "510501"; break;
                case "德阳": result = "510601"; break;
                case "绵阳": result = "510701"; break;
                case "遂宁": result = "510901"; break;
                case "内江": result = "511001"; break;
                case "乐山": result = "511101"; break;
                case "宜宾": result = "512501"; break;
                case "广元": result = "510801"; break;
                case "达州": result = "513021"; break;
                case "资阳": result = "513401"; break;
                case "攀枝花": result = "510401"; break;
                case "阿坝": result = "510402"; break;
                case "甘孜": result = "510403"; break;
                case "凉山": result = "510404"; break;
                case "广安": result = "510405"; break;
                case "巴中": result = "510406"; break;
                case "黔江": result = "500239"; break;

                case "贵阳": result = "520101"; break;
                case "六盘水": result = "520200"; break;
                case "铜仁": result = "522201"; break;
                case "安顺": result = "522501"; break;
                case "凯里": result = "522601"; break;
                case "都匀": result = "522701"; break;
                case "兴义": result = "522301"; break;
                case "毕节": result = "522421"; break;
                case "遵义": result = "522101"; break;

                case "昆明": result = "530101"; break;
                case "德宏": result = "530201"; break;
                case "曲靖": result = "532201"; break;
                case "楚雄": result = "532301"; break;
                case "玉溪": result = "532401"; break;
                case "红河": result = "532501"; break;
                case "文山": result = "532621"; break;
                case "思茅": result = "532721"; break;
                case "昭通": result = "532101"; break;
                case "西双版纳": result = "532821"; break;
                case "大理": result = "532901"; break;
                case "保山": result = "533001"; break;
                case "怒江": result = "533121"; break;
                case "丽江": result = "533221"; break;
                case "迪庆": result = "533321"; break;
                case "临沧": result = "533521"; break;

                case "拉萨": result = "540101"; break;
                case "昌都": result = "542121"; break;
                case "山南": result = "542221"; break;
                case "日喀则": result = "542301"; break;
                case "那曲": result = "542421"; break;
                case "阿里": result = "542523"; break;
                case "林芝": result = "542621"; break;

                case "西安": result = "610101"; break;
                case "铜川": result = "610201"; break;
                case "宝鸡": result = "610301"; break;
                case "咸阳": result = "610401"; break;
                case "渭南": result = "612101"; break;
                case "汉中": result = "612301"; break;
                case "安康": result = "612401"; break;
                case "商洛": result = "612501"; break;
                case "延安": result = "612601"; break;
                case "榆林": result = "612701"; break;

                case "兰州": result = "620101"; break;
                case "白银": result = "620401"; break;
                case "金昌": result = "620301"; break;
                case "天水": result = "620501"; break;
                case "张掖": result = "622201"; break;
                case "武威": result = "622301"; break;
                case "定西": result = "622421"; break;
                case "平凉": result = "622701"; break;
                case "临夏": result = "622901"; break;
                case "嘉峪关": result = "620201"; break;
                case "酒泉": result = "622102"; break;

                case "西宁": result = "630100"; break;
                case "果洛": result = "632121"; break;
                case "海西": result = "632221"; break;
                case "格尔木": result = "632321"; break;
                case "海东": result = "632521"; break;
                case "海北": result = "632621"; break;
                case "玉树": result = "632721"; break;
                case "黄南": result = "632802"; break;

                case "银川": result = "640101"; break;
                case "石嘴山": result = "640201"; break;
                case "吴忠": result = "642101"; break;
                case "固原": result = "642221"; break;

                case "乌鲁木齐": result = "650101"; break;
                case "克拉玛依": result = "650201"; break;
                case "吐鲁番": result = "652101"; break;
                case "哈密": result = "652201"; break;
                case "昌吉": result = "652301"; break;
                case "博乐": result = "652701"; break;
                case "库尔勒": result = "652801"; break;
                case "阿克苏": result = "652901"; break;
                case "克州": result = "653001"; break;
                case "喀什": result = "653101"; break;
                case "伊犁": result = "654101"; break;
                case "石河子": result = "655001"; break;
                case "塔城": result = "655002"; break;
                case "阿勒泰": result = "655003"; break;
                case "和田": result = "653201"; break;
                
                // The order of the labels has no effect on the result. A new name can go anywhere
                // in the switch, but a label that already exists makes the build fail.
                case "台北": result = "710001"; break;
                case "澳门": result = "820000"; break;
                case "香港": result = "810000"; break;

            }

            // Returns either the single matched code or the initial empty string, with no further
            // change to the code.
            return result;
        }
    }
}
