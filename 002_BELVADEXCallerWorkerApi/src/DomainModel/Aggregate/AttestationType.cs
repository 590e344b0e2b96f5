/*
 * Defines a certification kind with a name, icon and description, which MerchantAttestation refers
 * to.
 */
namespace DomainModel.Aggregate
{
    /// <summary>
    /// 认证类型
    /// </summary>
    public class AttestationType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>认证图标</summary>
        public string PictrueName { get; set; }

        public string Describe { get; set; }
    }
}
