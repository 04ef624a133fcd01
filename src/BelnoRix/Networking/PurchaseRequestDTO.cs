/*
 * Base request for purchases. It adds the market, the original product id (from subscriptionId)
 * and the token to the user fields.
 */
namespace BelnoRix.Networking
{
  public class PurchaseRequestDTO : UserIdentificatorDTO
  {
    /// <summary>
    /// The parameterless form uses the current market, no user and "-1" for the subscription and
    /// token.
    /// </summary>
    public PurchaseRequestDTO()
      : this(null, Constants.CurrentMarket, "-1", "-1")
    {
    }

    public PurchaseRequestDTO(
      MobileServiceUser user, Constants.Market marketId, string subscriptionId, string token)
      : base(user)
    {
      // The market enum is stored as its integer value.
      this.marketId = (int) marketId;
      originalProductID = subscriptionId;
      this.token = token;
    }

    private int marketId { get; set; }
    public string originalProductID { get; set; }
    public string token { get; set; }
  }
}
