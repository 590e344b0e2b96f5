namespace BELVADEX.Caller.WorkerApi.Common.Enum
{
    /// <summary>
    /// 验证码类型：验证码的键为 类型名 + 手机号；同一用途的两个名字取同一个值，键就相同
    /// </summary>
    public enum CaptchaType
    {
        /// <summary>注册</summary>
        Regist = 1,
        /// <summary>登录</summary>
        Factor = 2,
        /// <summary>重置密码</summary>
        ResetPassword = 3,
        /// <summary>更换手机号</summary>
        ChangePhone = 4,
        /// <summary>快捷登录</summary>
        QuickLogin = 5,
        /// <summary>注册（师傅、商户）</summary>
        Register = Regist,
        /// <summary>登录（商户）</summary>
        Login = Factor,
        /// <summary>重置密码</summary>
        ResetPwd = ResetPassword,
        /// <summary>更换手机号</summary>
        UpdatePhone = ChangePhone,
    }
}
