
/*
 * Purchase request that carries the key of the sport event whose lost bets are closed. The key is
 * wrapped in a SportEventKeyDTO.
 */
namespace BelnoRix.Networking
{
  public class CloseLostBetsRequestDTO : PurchaseRequestDTO
  {
    /// <summary>
    /// The parameterless form passes a null event key, which still goes to the SportEventKeyDTO
    /// constructor.
    /// </summary>
    public CloseLostBetsRequestDTO()
      : this(null, null, Constants.CurrentMarket, "-1", "-1")
    {
    }

    public CloseLostBetsRequestDTO(
      MobileServiceUser user, ISportEventKey eventKey, Constants.Market marketId, string subscriptionId,
      string token) : base(user, marketId, subscriptionId, token)
    {
      eventID = new SportEventKeyDTO(eventKey);
    }

    public SportEventKeyDTO eventID { get; set; }
  }
}
