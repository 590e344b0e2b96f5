/*
 * Links a merchant to one AttestationType it holds, by MerchantId and AttestationTypeId.
 */
namespace DomainModel.Aggregate
{
    /// <summary>
    /// 商户系统认证
    /// </summary>
    public class MerchantAttestation
    {
        public int Id { get; set; }

        public int MerchantId { get; set; }

        public int AttestationTypeId { get; set; }

        public AttestationType AttestationType { get; set; }
    }
}
