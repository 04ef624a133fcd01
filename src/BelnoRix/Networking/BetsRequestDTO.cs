/*
 * Request for a user's bets, sending the bet type as its integer value.
 */
namespace BelnoRix.Networking
{
  public class BetsRequestDTO : UserIdentificatorDTO
  {
    public BetsRequestDTO(MobileServiceUser user, BetType betType)
      : base(user)
    {
      this.betType = (int) betType;
    }

    public int betType { get; set; }
  }
}
