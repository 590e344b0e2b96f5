namespace BELVADEX.Caller.WorkerApi.Common.Enum
{
    /// <summary>
    /// 验证码类型：验证码的键为 类型名 + 手机号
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
        /// <summary>注册（师傅）</summary>
        Register = 6,
        /// <summary>登录（商户）</summary>
        Login = 7,
        /// <summary>重置密码（师傅）</summary>
        ResetPwd = 8,
        /// <summary>更换手机号（师傅）</summary>
        UpdatePhone = 9,
    }
}
