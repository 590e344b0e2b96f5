/*
 * Defines the numeric codes an ActionResult can carry, which ActionResult.Code turns into the
 * response's error code. Value 0 is success under many alias names, and 1001 is a system error
 * with aliases. Values 1002 to 1238 run without gaps, and 1500 to 1502 plus 1240 come last; a few
 * later members alias earlier ones. Many distinct values share one Description, so the number, not
 * the text, tells errors apart. ActionResult.Convert reads a description only for Success; failure
 * text comes from the result's Message.
 */
using System.ComponentModel;

namespace DomainModel.Enum
{
    /// <summary>
    /// 接口返回码：成功为 0，系统错误为 1001，其余各自一个编号
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// ActionResult's Code returns 0 whenever IsSuccess is true. default(ErrorCode) is also
        /// Success, so a result whose ErrorCode was never assigned holds Success.
        /// </summary>
        [Description("成功")]
        Success = 0,

        /// <summary>
        /// Names differing only in case are separate identifiers, so Success, SUCCESS and success
        /// all compile. All three equal 0, so parsing any of them gives the same value.
        /// </summary>
        [Description("成功")]
        SUCCESS = Success,

        [Description("成功")]
        success = Success,

        [Description("成功")]
        Successful = Success,

        [Description("成功")]
        SUCCESSFUL = Success,

        [Description("成功")]
        Succeeded = Success,

        /// <summary>
        /// Sucess is one more alias of 0. It changes nothing at runtime, and removing it would
        /// break only code that names it.
        /// </summary>
        [Description("成功")]
        Sucess = Success,

        [Description("成功")]
        NoError = Success,

        [Description("成功")]
        NO_ERROR = Success,

        /// <summary>
        /// A switch over ErrorCode can use only one of these zero-valued names as a case label,
        /// because duplicate constant labels are rejected.
        /// </summary>
        [Description("成功")]
        OK = Success,

        /// <summary>
        /// Identifiers may use Chinese letters, so 操作成功 and the other Chinese-named members are
        /// ordinary enum members.
        /// </summary>
        [Description("成功")]
        操作成功 = Success,

        [Description("成功")]
        正确 = Success,

        [Description("成功")]
        成功 = Success,

        [Description("成功")]
        请求成功 = Success,

        [Description("成功")]
        ProcessSuccessed = Success,

        [Description("成功")]
        AcceptSuccessfuly = Success,

        /// <summary>
        /// None and NONE give zero a neutral name. A zero-initialized ErrorCode may therefore show
        /// as None, Success or another zero alias, depending on which name a lookup returns.
        /// </summary>
        [Description("成功")]
        None = Success,

        [Description("成功")]
        NONE = Success,

        /// <summary>
        /// ActionResult.ERROR refers to this value, so results built with that constant report code
        /// 1001.
        /// </summary>
        [Description("系统错误")]
        SystemError = 1001,

        /// <summary>
        /// These are aliases of 1001, including lowercase systemError, which differs from
        /// SystemError only by case.
        /// </summary>
        [Description("系统错误")]
        系统错误 = SystemError,

        [Description("系统错误")]
        SYSTEM_ERROR = SystemError,

        [Description("系统错误")]
        systemError = SystemError,

        /// <summary>
        /// From here to 验证码错误 (1238), values rise by one per member. The names follow ordinal sort
        /// order: upper case first, then lower case, then Chinese.
        /// </summary>
        [Description("Token为空")]
        ACCESS_TOKEN_IS_EMPTY = 1002,

        [Description("操作过于频繁")]
        ACTION_TOO_FAST = 1003,

        [Description("地址解析错误")]
        ADDRESS_PARSE_ERROR = 1004,

        /// <summary>
        /// Several distinct values share the text 参数错误, among them APIParamError 1005,
        /// ERR_PARAMETER 1028, InvalidParameter 1054 and PARAM 1110, so a client must match on the
        /// number.
        /// </summary>
        [Description("参数错误")]
        APIParamError = 1005,

        [Description("APIToken无效")]
        APIToken无效 = 1006,

        /// <summary>
        /// Token failures are spread over many values described as Token无效, such as 1007, 1008,
        /// 1034, 1048 and 1152. A check that lists only one of them misses the others.
        /// </summary>
        [Description("Token无效")]
        AUTHENTICATION_TOKEN_INVALID = 1007,

        [Description("Token无效")]
        AccessTokenInvalid = 1008,

        /// <summary>
        /// Missing-merchant codes are spread the same way, for example 1009, 1014, 1063 and 1066,
        /// all described as 商户不存在.
        /// </summary>
        [Description("商户不存在")]
        AccountNoFoundMerchant = 1009,

        [Description("申请授权失败")]
        ApplyAuthFail = 1010,

        [Description("未授权")]
        Auth = 1011,

        [Description("业务处理失败")]
        BizError = 1012,

        [Description("微信统一下单失败")]
        CallUnifiedOrderError = 1013,

        [Description("商户不存在")]
        CanNotGetMerchant = 1014,

        [Description("订单不存在")]
        CanNotGetOrder = 1015,

        [Description("验证码错误")]
        CaptchaError = 1016,

        [Description("验证码无效")]
        CaptchaInvalid = 1017,

        [Description("子订单错误")]
        Caused10SubError = 1018,

        [Description("未知错误")]
        Common_Error = 1019,

        [Description("数据错误")]
        DATA_ERROR = 1020,

        [Description("数据保存失败")]
        DATA_SAVE_ERROR = 1021,

        [Description("数据库操作失败")]
        DataBaseFail = 1022,

        [Description("身份证号错误")]
        DataIdentityCradErro = 1023,

        [Description("数据为空")]
        DataNull = 1024,

        [Description("没有更多数据")]
        DontHaveMore = 1025,

        [Description("参数错误")]
        ERROR_INT_PAEMTER = 1026,

        [Description("商户用户错误")]
        ERROR_MERCHANT_USER = 1027,

        [Description("参数错误")]
        ERR_PARAMETER = 1028,

        /// <summary>
        /// EXCEPTION (1029) and Exception (1036) differ only by case but hold different values.
        /// Case-insensitive parsing of that word matches two members, while case-sensitive parsing
        /// finds exactly one.
        /// </summary>
        [Description("服务器异常")]
        EXCEPTION = 1029,

        [Description("请求为空")]
        EmptyRequest = 1030,

        [Description("Token为空")]
        EmptyToken = 1031,

        [Description("数据不存在")]
        EntityNotFound = 1032,

        [Description("未知错误")]
        Error = 1033,

        [Description("Token无效")]
        ErrorToken = 1034,

        [Description("师傅不存在")]
        Error_Get_WorkerIsNotExist = 1035,

        [Description("服务器异常")]
        Exception = 1036,

        [Description("服务器异常")]
        ExceptionError = 1037,

        /// <summary>
        /// FAILED (1038) and Fail (1041) are separate values with the same text 失败; Failed,
        /// declared later, aliases FAILED.
        /// </summary>
        [Description("失败")]
        FAILED = 1038,

        [Description("当前状态不允许此操作")]
        FORMAL_STATUS_FORBIDDEN = 1039,

        [Description("淘生活订单状态不允许此操作")]
        FORMAL_TAOLIFE_STATUS_FORBIDDEN = 1040,

        [Description("失败")]
        Fail = 1041,

        /// <summary>
        /// Fial_RequestFaile (1042) and Fial_Token (1043) are referenced by name as they stand.
        /// ActionResult.Code sends the number, so a rename leaves the response code unchanged but
        /// breaks any code that uses the name.
        /// </summary>
        [Description("请求失败")]
        Fial_RequestFaile = 1042,

        [Description("Token验证失败")]
        Fial_Token = 1043,

        [Description("格式错误")]
        FormalError = 1044,

        [Description("服务器异常")]
        INTERNAL_SERVER_ERROR = 1045,

        [Description("参数错误")]
        INVALID_INPUT = 1046,

        [Description("推荐码无效")]
        INVALID_RECOMMEND_CODE = 1047,

        [Description("Token无效")]
        INVALID_TOKEN = 1048,

        [Description("参数错误")]
        IllegalParameter = 1049,

        [Description("非法请求")]
        IllegalRequest = 1050,

        [Description("密码错误")]
        IncorrectPassword = 1051,

        [Description("数据无效")]
        InvalidData = 1052,

        [Description("Json格式错误")]
        InvalidJson = 1053,

        [Description("参数错误")]
        InvalidParameter = 1054,

        [Description("Token无效")]
        InvalidParameterToken = 1055,

        [Description("参数错误")]
        InvalidParams = 1056,

        [Description("参数错误")]
        InvalidPram = 1057,

        [Description("Token无效")]
        Invalid_Token = 1058,

        [Description("参数错误")]
        Invalid_param = 1059,

        [Description("Json格式错误")]
        JSON_ERROR = 1060,

        [Description("师傅不存在")]
        LOGIN_WORKER_ISNULL = 1061,

        [Description("Token无效")]
        LoginTokenError = 1062,

        [Description("商户不存在")]
        MERCHANTNOTFUND = 1063,

        [Description("商户重复注册")]
        MERCHANT_DUPLICATED_REGISTER = 1064,

        [Description("商户登录名为空")]
        MERCHANT_LOGINNAME_EMPTY = 1065,

        [Description("商户不存在")]
        MERCHANT_NOT_EXIST = 1066,

        [Description("商户不存在")]
        MERCHANT_NO_EXIST = 1067,

        [Description("参数为空")]
        MISS_PARAMETER = 1068,

        [Description("商户地址未设置")]
        MerchantAddressNotSet = 1069,

        [Description("商户信息为空")]
        MerchantInfoEmpty = 1070,

        [Description("商户项目不存在")]
        MerchantItemNotFound = 1071,

        [Description("商户不存在")]
        MerchantNotExist = 1072,

        [Description("商户不存在")]
        MerchantNotExists = 1073,

        [Description("商户不存在")]
        MerchantNotFound = 1074,

        [Description("商户不存在")]
        Merchant_Not_Exist = 1075,

        [Description("商户已停止接单")]
        Merchant_Stop_Order = 1076,

        [Description("参数为空")]
        MissingParameters = 1077,

        [Description("数据格式不正确")]
        ModelNotValid = 1078,

        [Description("主师傅已存在")]
        MontherWorkerExists = 1079,

        [Description("请求不能为空")]
        NOT_EMPTY_REQUEST = 1080,

        [Description("用户不存在")]
        NOT_FOUND_USER = 1081,

        [Description("验证码不存在")]
        NOT_FOUND_VERIFYCODE = 1082,

        [Description("无权操作此订单")]
        NO_ORDER_ACCESS = 1083,

        [Description("Token服务错误")]
        NO_TOKEN_SERVER_ERROR = 1084,

        [Description("参数为空")]
        NULL_PARAMENT = 1085,

        [Description("未认证")]
        NoAuthentication = 1086,

        [Description("数据不存在")]
        NoEntity = 1087,

        [Description("商户不存在")]
        NoMerchant = 1088,

        [Description("参数为空")]
        NoParamters = 1089,

        [Description("没有记录")]
        NoRecord = 1090,

        [Description("师傅不存在")]
        NoWorker = 1091,

        [Description("师傅无效")]
        NoibelungenWorker = 1092,

        [Description("未找到")]
        NotFind = 1093,

        [Description("未登录")]
        NotLoggedIn = 1094,

        [Description("非商户用户")]
        NotMerchantUser = 1095,

        [Description("参数错误")]
        OP_INPUT1 = 1096,

        /// <summary>
        /// Codes 1097 to 1101 cover an order that is cancelled, already taken, has an invalid id,
        /// does not exist, or was scanned twice.
        /// </summary>
        [Description("订单已取消")]
        ORDER_ALREADY_CANCELD = 1097,

        [Description("订单已被抢")]
        ORDER_HAS_SCRAMBLED = 1098,

        [Description("订单号无效")]
        ORDER_ID_INVALID = 1099,

        [Description("订单不存在")]
        ORDER_NOT_EXIST = 1100,

        [Description("订单重复扫码")]
        ORDER_SCAN_REPEAT = 1101,

        /// <summary>
        /// The ActionResult(bool, string) constructor assigns this code on failure, so such results
        /// report 1102 whatever their Message says.
        /// </summary>
        [Description("操作失败")]
        OperationFailed = 1102,

        [Description("订单不存在")]
        OrderIsNotExist = 1103,

        [Description("订单不存在")]
        OrderNotExist = 1104,

        [Description("订单不存在")]
        OrderNotFound = 1105,

        [Description("订单服务属性为空")]
        OrderServiceProIsNull = 1106,

        [Description("未知错误")]
        OtherError = 1107,

        [Description("未知错误")]
        OtherProblem = 1108,

        [Description("不在服务范围内")]
        OutOfServices = 1109,

        [Description("参数错误")]
        PARAM = 1110,

        [Description("参数错误")]
        PARAM_ERROR = 1111,

        [Description("参数为空")]
        ParameterBodyIsNotFound = 1112,

        [Description("参数为空")]
        ParameterCannotBeNull = 1113,

        [Description("参数错误")]
        ParameterError = 1114,

        [Description("参数错误")]
        ParameterIsInValid = 1115,

        [Description("参数错误")]
        ParameterValueError = 1116,

        [Description("参数为空")]
        ParametersMiss = 1117,

        [Description("参数错误")]
        ParamsFormatError = 1118,

        [Description("参数为空")]
        ParamsHasNull = 1119,

        [Description("参数为空")]
        ParamsNull = 1120,

        [Description("参数错误")]
        Params_Error = 1121,

        [Description("参数为空")]
        ParamterIsNull = 1122,

        [Description("参数错误")]
        ParemeterError = 1123,

        [Description("请勿进行此操作")]
        PleaseDontDoThatOperation = 1124,

        [Description("请先登录")]
        PleaseLogin = 1125,

        [Description("请先登录")]
        PleaseLoginFirst = 1126,

        [Description("属性Id不存在")]
        PropertyIdNotExist = 1127,

        [Description("子订单处理错误")]
        PrssCaused12SubError = 1128,

        [Description("超出可提现金额")]
        REFUSE_FOR_EXCEED_WITHDRAW = 1129,

        [Description("查询的数据不存在")]
        R_10_SelectUnExistsData = 1130,

        [Description("拒绝访问")]
        R_2004_AccessDenied = 1131,

        [Description("充值金额错误")]
        RechargeNumberError = 1132,

        [Description("记录已变更")]
        RecordHasChanged = 1133,

        [Description("参数为空")]
        RequiredMissing = 1134,

        /// <summary>
        /// The text 服务器异常 appears on many values, including 1029, 1036, 1037, 1045 and 1135. These
        /// are separate from SystemError (1001), whose text is 系统错误.
        /// </summary>
        [Description("服务器异常")]
        SERVER_ERROR = 1135,

        [Description("服务错误")]
        SERVICE_ERROR = 1136,

        [Description("服务器异常")]
        SYSTEM_EXCEPTION = 1137,

        [Description("设置不能为空")]
        SZBNKK = 1138,

        [Description("服务器异常")]
        ServerError = 1139,

        [Description("服务器异常")]
        ServerException = 1140,

        [Description("Token为空")]
        SessionTokenNotNull = 1141,

        [Description("结算信息不存在")]
        Settlement_isnotexist = 1142,

        [Description("抢单服务未知异常")]
        SezureServeUnknownException = 1143,

        [Description("服务器异常")]
        SystemHandleException = 1144,

        [Description("Token无效")]
        System_AccessTokenIsInvalid = 1145,

        [Description("Token为空")]
        TOKEN_MISS = 1146,

        [Description("标签数量超出范围")]
        TagCountOutOfRange = 1147,

        [Description("二维码场景无效")]
        TempQRCodeSceneInvalid = 1148,

        [Description("支付宝账号或真实姓名为空")]
        TheAliPayAccountOrRealNameIsNull = 1149,

        [Description("Token为空")]
        TokeNotEmpty = 1150,

        [Description("Token无效")]
        TokenError = 1151,

        [Description("Token无效")]
        TokenInvalid = 1152,

        [Description("Token为空")]
        TokenIsNull = 1153,

        [Description("Token为空")]
        TokenMissed = 1154,

        [Description("Token为空")]
        TokenNotNull = 1155,

        [Description("Token为空")]
        TokenNullOrWhiteSpace = 1156,

        [Description("Token无效")]
        TokenParameterError = 1157,

        [Description("Token无效")]
        Token_Error = 1158,

        [Description("Token不存在")]
        Token不存在 = 1159,

        [Description("Token为空")]
        Token为空 = 1160,

        [Description("用户Id已过期")]
        UIdExpired = 1161,

        [Description("网络未连接")]
        UNConnectedNetwork = 1162,

        [Description("未知错误")]
        UNKNOWN = 1163,

        [Description("参数为空")]
        URL_MISSING_NEED_PARAM = 1164,

        [Description("支付宝账号未绑定")]
        USERALIPAY_NOT_REGISTER = 1165,

        [Description("用户不存在")]
        USER_NOT_EXIST = 1166,

        [Description("用户未登录")]
        USER_NOT_LOGIN = 1167,

        [Description("Token已过期")]
        UTokenExpired = 1168,

        [Description("用户已存在")]
        UidExist = 1169,

        [Description("未授权")]
        Unauthorized = 1170,

        [Description("服务器异常")]
        UnhandledException = 1171,

        /// <summary>
        /// Unknown (1172) and UNKNOWN (1163) differ only by case yet hold different values, and
        /// several other codes also share the text 未知错误.
        /// </summary>
        [Description("未知错误")]
        Unknown = 1172,

        [Description("未知错误")]
        UnknownError = 1173,

        [Description("服务器异常")]
        UnknownException = 1174,

        [Description("未知错误")]
        Unspecified_error = 1175,

        [Description("用户不存在")]
        UserIsNotExist = 1176,

        [Description("用户不存在")]
        UserNotExist = 1177,

        [Description("用户不存在")]
        UserNotExit = 1178,

        [Description("用户不存在")]
        UserNotFound = 1179,

        [Description("Token无效")]
        VERIFY_TOKEN_FAILED = 1180,

        [Description("验证失败")]
        VerificationFail = 1181,

        /// <summary>
        /// Two values, 1182 and 1183, both describe a worker barred from taking orders.
        /// </summary>
        [Description("师傅被禁止接单")]
        WORKER_ALLOW_ACCEPT_ORDER_FOBIDDEN = 1182,

        [Description("师傅被禁止接单")]
        WORKER_FORBIDEN_ACCEPT_ORDER = 1183,

        [Description("师傅不存在")]
        WORKER_NO_EXIST = 1184,

        /// <summary>
        /// NoibelungenWorker (1092) and WorkerInvalid (1185) share the text 师傅无效.
        /// </summary>
        [Description("师傅无效")]
        WorkerInvalid = 1185,

        [Description("师傅不存在")]
        WorkerNotExists = 1186,

        [Description("师傅不存在")]
        WorkerNotFound = 1187,

        [Description("师傅未注册")]
        WorkerNotRegister = 1188,

        [Description("推荐师傅状态错误")]
        WorkerRecommendedWorkerStatusError = 1189,

        [Description("师傅手机号不能为空")]
        Worker_Mobile_IsNotNull = 1190,

        [Description("师傅未登录")]
        Worker_NouUserLogin = 1191,

        [Description("师傅Id错误")]
        WorkeridErr = 1192,

        [Description("微信商户信息已删除")]
        WxMerchantInfoIsDeletedError = 1193,

        [Description("微信支付接口超时")]
        WxPayApiTimeOutError = 1194,

        [Description("您没有订单")]
        YouHaveNoOrder = 1195,

        [Description("账户资金流水失败")]
        ZH_ZJLSB = 1196,

        [Description("Token已过期")]
        ZJCX_TOKE_YQ = 1197,

        [Description("代理商不存在")]
        agentNotExist = 1198,

        /// <summary>
        /// ErrorCode.auditing (1199) is an error code and is unrelated to
        /// ApplicationFormsStatusEnum.Auditing (3); the two enums convert into each other only with
        /// an explicit cast.
        /// </summary>
        [Description("审核中")]
        auditing = 1199,

        [Description("已有记录并已撤销")]
        hadRecordAndRevoke = 1200,

        [Description("商户不存在")]
        merchantNotExist = 1201,

        [Description("参数错误")]
        parmaterError = 1202,

        [Description("重复请求")]
        repeatRequest = 1203,

        [Description("操作失败")]
        result2Failed = 1204,

        [Description("Token为空")]
        tokenIsEmpty = 1205,

        /// <summary>
        /// tokenIsNull (1206) and TokenIsNull (1153) differ only in the case of the first letter,
        /// so a case-insensitive parse again matches two values.
        /// </summary>
        [Description("Token为空")]
        tokenIsNull = 1206,

        [Description("师傅已存在")]
        workerIsExist = 1207,

        /// <summary>
        /// Chinese-named codes run from 1208 to 1238.
        /// </summary>
        [Description("不能为空")]
        不能为空 = 1208,

        [Description("参数不完整或不正确")]
        参数不完整或不正确 = 1209,

        [Description("参数为空")]
        参数为空 = 1210,

        [Description("参数错误")]
        参数错误 = 1211,

        [Description("商家Id不存在")]
        商家Id不存在 = 1212,

        [Description("商户不存在")]
        商户不存在 = 1213,

        [Description("密码格式不正确")]
        密码格式不正确 = 1214,

        [Description("工人Id不存或不属于当前商家")]
        工人Id不存或不属于当前商家 = 1215,

        [Description("工人不存在")]
        工人不存在 = 1216,

        /// <summary>
        /// Digits may follow the first character of an identifier, so the 1 in this name is part of
        /// the name, not a value.
        /// </summary>
        [Description("工人处于1小时限单状态")]
        工人处于1小时限单状态 = 1217,

        [Description("微信下单未成功")]
        微信下单未成功 = 1218,

        [Description("微信下单超时")]
        微信下单超时 = 1219,

        [Description("惟I，API，PARAMS，ERROR")]
        惟I_API_PARAMS_ERROR = 1220,

        [Description("手机号已存在")]
        手机号已存在 = 1221,

        [Description("找不到商户信息")]
        找不到商户信息 = 1222,

        [Description("操作失败")]
        操作失败 = 1223,

        [Description("无此姓名")]
        无此姓名 = 1224,

        [Description("无此订单")]
        无此订单 = 1225,

        [Description("未知错误")]
        未知错误 = 1226,

        [Description("淘生活订单状态错误")]
        淘生活订单状态错误 = 1227,

        [Description("生成验证码失败")]
        生成验证码失败 = 1228,

        /// <summary>
        /// Punctuation cannot appear in an identifier, so an underscore stands where the
        /// Description has a comma.
        /// </summary>
        [Description("登陆信息验证失败，非法操作")]
        登陆信息验证失败_非法操作 = 1229,

        [Description("缺少额必填参数")]
        缺少额必填参数 = 1230,

        [Description("触发系统错误机制但未知的异常")]
        触发系统错误机制但未知的异常 = 1231,

        [Description("订单不存在")]
        订单不存在 = 1232,

        [Description("订单信息不存在")]
        订单信息不存在 = 1233,

        [Description("账号不存在")]
        账号不存在 = 1234,

        [Description("账户序列中有正在处理的交易")]
        账户序列中有正在处理的交易 = 1235,

        [Description("非法token")]
        非法token = 1236,

        [Description("验证码不存在")]
        验证码不存在 = 1237,

        [Description("验证码错误")]
        验证码错误 = 1238,
        // 订单部分（Order）用到的：新编号从 1500 起
        [Description("失败")]
        Failed = FAILED,
        /// <summary>
        /// Each member written as another member's name takes that member's value: 无效的Token is
        /// 1152, 缺少必要参数 is 1068, WorkerIsNoExist is 1184, ServiceOrderIsNoEist is 1104 and NotExist
        /// is 1032.
        /// </summary>
        [Description("Token无效")]
        无效的Token = TokenInvalid,
        [Description("参数为空")]
        缺少必要参数 = MISS_PARAMETER,
        [Description("师傅不存在")]
        WorkerIsNoExist = WORKER_NO_EXIST,
        /// <summary>
        /// Because it aliases OrderNotExist, a result failed with ServiceOrderIsNoEist sends 1104
        /// through ActionResult.Code, the same as OrderNotExist.
        /// </summary>
        [Description("订单不存在")]
        ServiceOrderIsNoEist = OrderNotExist,
        [Description("数据不存在")]
        NotExist = EntityNotFound,
        /// <summary>
        /// New values restart at 1500 instead of continuing from 1240, so 1241 to 1499 carry no
        /// name.
        /// </summary>
        [Description("登录信息错误")]
        LoginError = 1500,
        [Description("无效的订单")]
        无效并致订单 = 1501,
        /// <summary>
        /// Value 1502 extends the meaning of 1501 to also cover a lack of permission on the order.
        /// </summary>
        [Description("无效的订单或无操作订单权限")]
        无效的订单或无操作订单权限 = 1502,

        /// <summary>
        /// Declared last but valued 1240, one past the Chinese block's 1238, with 1239 left
        /// unnamed; where a member is declared has no effect on its value. It is distinct from
        /// INVALID_TOKEN (1048), Invalid_Token (1058) and TokenInvalid (1152).
        /// </summary>
        [Description("Token无效")]
        InValidToken = 1240,
    }
}
