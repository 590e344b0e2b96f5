/*
 * Shapes the worker certification data. WorkerSystemCertificationResponse describes an application
 * that is approved or under review, including group, leader and delegation flags.
 * WorkerSystemUnCertificationResponse returns the fields of a failed application so it can be
 * filled in again. It carries both the image file names, which can be sent back unchanged, and
 * their full URLs for display. Both include the list of available work types as
 * WorkerSystemTypeResponse entries, each with its own certification conditions.
 */
using System.Collections.Generic;

namespace BELVADEX.Caller.WorkerApi.Models.Worker
{
    /// <summary>
    /// 已经认证或认证中的认证信息
    /// </summary>
    public class WorkerSystemCertificationResponse
    {
        /// <summary>认证条件</summary>
        public List<string> AdditionalConditionList { get; set; }

        /// <summary>团队名称</summary>
        public string GroupName { get; set; }

        /// <summary>身份证正面照地址</summary>
        public string IDFrontImg { get; set; }

        /// <summary>身份证反面照地址</summary>
        public string IDMaskImage { get; set; }

        /// <summary>
        /// The ID number is passed as a string, so leading zeros and a trailing letter survive.
        /// </summary>
        public string IDNumber { get; set; }

        /// <summary>是否已经授权 1：是 0：否</summary>
        public string IsEntrust { get; set; }

        /// <summary>是否组长 1：是 0：否</summary>
        public string Leader { get; set; }

        public string Realname { get; set; }

        /// <summary>屏蔽设置</summary>
        public string ScreenType { get; set; }

        /// <summary>认证申请提交时间</summary>
        public string SubmitDate { get; set; }

        /// <summary>个人头像地址</summary>
        public string WorkerImgUrl { get; set; }

        /// <summary>工种类型 Id</summary>
        public string WorkerSystemType { get; set; }

        /// <summary>
        /// Not initialized, so it is null unless the query fills it.
        /// </summary>
        public List<WorkerSystemTypeResponse> WorkerSystemTypeList { get; set; }
    }

    /// <summary>
    /// 还未认证的认证信息（上次未通过的申请，用于重新填写）
    /// </summary>
    public class WorkerSystemUnCertificationResponse
    {
        /// <summary>工种类型 Id</summary>
        public string WorkerSystemType { get; set; }

        public string RealName { get; set; }

        public string IdNumber { get; set; }

        /// <summary>身份证正面照文件名（重新申请时可原样传回）</summary>
        public string IDFrontImg { get; set; }

        /// <summary>身份证反面照文件名</summary>
        public string IDMaskImage { get; set; }

        /// <summary>个人头像地址</summary>
        public string WorkerImgUrl { get; set; }

        /// <summary>
        /// Full URL of the back image, while IDMaskImage holds only the file name.
        /// </summary>
        public string IDMaskImgUrl { get; set; }

        /// <summary>
        /// Full URL of the front image, the counterpart of the IDFrontImg file name.
        /// </summary>
        public string IDFrontImgUrl { get; set; }

        public List<WorkerSystemTypeResponse> WorkerSystemTypeList { get; set; }
    }

    /// <summary>
    /// 工种类型
    /// </summary>
    public class WorkerSystemTypeResponse
    {
        /// <summary>
        /// The id is a string, and it is what WorkerSystemType refers to.
        /// </summary>
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>认证条件</summary>
        public string AdditionalConditions { get; set; }
    }
}
