/*
 * Looks up a user by login name, optionally narrowed to one user type, and accepts the sign-in
 * only when the supplied password equals the stored one exactly. The user comes back inside an
 * ActionResult. A second method records a device id on a user and saves it through the same
 * injected repository. Login in MerchantInfo calls the sign-in first and then passes the returned
 * user to the device update.
 */
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service.Worker
{
    /// <summary>
    /// 登录
    /// </summary>
    public class LogonProcessor
    {
        private readonly IUserRepository userRepository;

        public LogonProcessor(IUserRepository userRepository)
        {
            this.userRepository = userRepository;
        }

        /// <summary>
        /// 手机号密码登录；userType 为 0 时不限用户类型
        /// </summary>
        public ActionResult<User> PhoneSignIn(string loginName, string password, int userType = 0)
        {
            var result = new ActionResult<User>();
            // A userType of 0 switches the type filter off. Any other value must equal the enum's
            // integer value.
            var user = userRepository.First(a => a.LoginName == loginName && (userType == 0 || (int)a.UserType == userType));
            if (user == null)
            {
                return ActionResult.Fail(result, ErrorCode.UserNotExit, ErrorCode.UserNotExit.GetDescriptionFromEnumValue());
            }
            // A null or empty password always fails, even when the stored password is empty too.
            if (string.IsNullOrEmpty(password) || user.Password != password)
            {
                return ActionResult.Fail(result, ErrorCode.VerificationFail, "密码错误");
            }
            result.ResultObject = user;
            return ActionResult.Succeed(result);
        }

        /// <summary>
        /// 更新登录设备
        /// </summary>
        public void UpdateDeviceId(User user, string deviceId)
        {
            // A device record is created on first use, so the assignment below cannot hit a null
            // MobileDevice.
            if (user.MobileDevice == null)
            {
                user.MobileDevice = new MobileDevice();
            }
            user.MobileDevice.DeviceId = deviceId;
            userRepository.Save(user);
        }
    }
}
