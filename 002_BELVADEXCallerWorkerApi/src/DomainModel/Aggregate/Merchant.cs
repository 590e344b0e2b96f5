/*
 * Holds Merchant's identity fields: id, linked UserId, phone number and a delete flag.
 */
namespace DomainModel.Aggregate
{
    /// <summary>
    /// 商户
    /// </summary>
    public partial class Merchant
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public string PhoneNumber { get; set; }

        public bool IsDelete { get; set; }
    }
}
