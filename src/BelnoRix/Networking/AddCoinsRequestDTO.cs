/*
 * Purchase request that adds a coin package id to the user, market, subscription and token fields.
 */
namespace BelnoRix.Networking
{
  public class AddCoinsRequestDTO : PurchaseRequestDTO
  {
    /// <summary>
    /// Defaults to no user and "-1" for the package, subscription and token.
    /// </summary>
    public AddCoinsRequestDTO()
      : this(null, "-1", Constants.CurrentMarket, "-1", "-1")
    {
    }

    public AddCoinsRequestDTO(
      MobileServiceUser user, string packageId, Constants.Market marketId, string subscriptionId,
      string token) : base(user, marketId, subscriptionId, token)
    {
      this.packageId = packageId;
    }

    private string packageId { get; set; }
  }
}
