/*
 * Groups small response shapes for the client account API: a wrapper around the user's Info, the
 * token refresh result, single and multiple image paths, a phone number with captcha, and a
 * description text. Only Info and ImagePathListResponse have mapping logic. The rest are plain
 * string holders that callers fill.
 */
using DomainModel.Contract;
using System.Collections.Generic;
using System.Web;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Models.Client
{
    /// <summary>
    ///个人用户信息
    /// </summary>
    public class ClientInfoResponse
    {
        public ClientInfoResponse()
        {
            Info = new Info();
        }

        public Info Info { get; set; }
    }

    /// <summary>
    /// 刷新token返回
    /// </summary>
    public class TokenResponse
    {
        public TokenResponse()
        {

        }

        public string Token { get; set; }

        public string UserId { get; set; }

        public string IsMerchantWorker { get; set; }

        public string IsWxMerchant { get; set; }

        public string Realname { get; set; }
    }

    /// <summary>
    /// 图片地址
    /// </summary>
    public class ImgPathResponse
    {
        public ImgPathResponse()
        {
        }

        public string ImgPath { get; set; }

    }

    /// <summary>
    /// 多个图片地址
    /// </summary>
    public class ImagePathListResponse
    {
        /// <summary>
        /// Stores the given list reference as is, so later changes to that list show in the
        /// response. A null argument gives a null ImagePathList.
        /// </summary>
        public ImagePathListResponse(List<string> strList)
        {
            ImagePathList = strList;
        }

        public List<string> ImagePathList { get; set; }


    }

    /// <summary>
    /// 时时获取手机号和验证
    /// </summary>
    public class PhoneCaptchaResponse
    {
        public PhoneCaptchaResponse()
        {
        }

        public string PhoneNumber { get; set; }

        public string Captcha { get; set; }
    }

    /// <summary>
    ///描述文字
    /// </summary>
    public class DescriptionResponse
    {
        public string Description { get; set; }

        public DescriptionResponse()
        {
        }
    }

    public class Info
    {
        public Info()
        { }
        /// <summary>
        /// Builds two URLs from the head portrait name, using the 1x1 thumbnail and 1x1 full-size
        /// head paths. With no portrait both are empty strings rather than null. Account and
        /// PhoneNumber both take the phone number, and QrCode is a fixed constant not derived from
        /// the client.
        /// </summary>
        public Info(IClient client)
        {
            SmallPic = null == client.HeadPortrait ? string.Empty : PicturePath.HeadThumbnailPicturePath1x1 + client.HeadPortrait.Name;
            HqPic = null == client.HeadPortrait ? string.Empty : PicturePath.HeadPicturePathFor1x1 + client.HeadPortrait.Name;
            Account = client.PhoneNumber;
            NickName = client.NickName;
            PhoneNumber = client.PhoneNumber;
            QrCode = "http://www.baidu.com";
        }

        public string SmallPic { get; set; }

        public string HqPic { get; set; }

        public string NickName { get; set; }

        public string Account { get; set; }

        public string PhoneNumber { get; set; }

        public string QrCode { get; set; }
    }
}
