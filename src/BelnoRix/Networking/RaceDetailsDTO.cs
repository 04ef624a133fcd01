
/*
 * Race details request for an event key, with the bet type sent as an integer.
 */
namespace BelnoRix.Networking
{
  public class RaceDetailsDTO : SportEventRequestDTO
  {
    public RaceDetailsDTO(MobileServiceUser user, ISportEventKey eventKey, BetType betType)
      : base(user, eventKey)
    {
      this.betType = (int) betType;
    }
    
    public int betType { get; set; }
  }
}
