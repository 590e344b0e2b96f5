/*
 * Holds a single decimal Amount; the parameterless constructor leaves it at zero.
 */
namespace DomainModel.ValueObjects
{
    /// <summary>
    /// 金额
    /// </summary>
    public class Money
    {
        public Money()
        {
        }

        public Money(decimal amount)
        {
            Amount = amount;
        }

        public decimal Amount { get; set; }
    }
}
