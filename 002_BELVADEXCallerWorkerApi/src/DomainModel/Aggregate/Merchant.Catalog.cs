/*
 * Gives every new Merchant a UserType that starts as UserType.Merchant.
 */
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    public partial class Merchant
    {
        public UserType UserType { get; set; } = UserType.Merchant;
    }
}
