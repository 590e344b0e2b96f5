/*
 * Adds profile data to Merchant, such as its number, founding date, business, size, staff count,
 * service hours and intro, plus typed pictures and certifications. It also declares that Merchant
 * implements IMerchant.
 */
using System;
using System.Collections.Generic;
using DomainModel.Contract;

namespace DomainModel.Aggregate
{
    public partial class Merchant : IMerchant
    {
        /// <summary>商户编号</summary>
        public string Number { get; set; }

        /// <summary>企业性质</summary>
        public string Property { get; set; }

        /// <summary>成立时间</summary>
        public DateTime EstablishedTime { get; set; }

        /// <summary>主营业务</summary>
        public string MainBusiness { get; set; }

        /// <summary>经营面积</summary>
        public string Area { get; set; }

        /// <summary>规模</summary>
        public string Scale { get; set; }

        /// <summary>员工人数</summary>
        public int StaffNumber { get; set; }

        /// <summary>服务时间</summary>
        public string ServiceTime { get; set; }

        /// <summary>服务范围</summary>
        public string ServiceScope { get; set; }

        /// <summary>简介</summary>
        public string Intro { get; set; }

        /// <summary>签名</summary>
        public string Signature { get; set; }

        /// <summary>等级</summary>
        public int Grade { get; set; }

        /// <summary>是否开启呼叫</summary>
        public bool CanCall { get; set; }

        /// <summary>
        /// MerchantPictures carries a PictureType, unlike the four MerchantPicture lists elsewhere
        /// in Merchant, so this one list holds several kinds of pictures told apart by that field.
        /// </summary>
        public List<MerchantPictures> Pictures { get; set; } = new List<MerchantPictures>();

        /// <summary>系统认证</summary>
        public List<MerchantAttestation> Attestations { get; set; } = new List<MerchantAttestation>();
    }
}
