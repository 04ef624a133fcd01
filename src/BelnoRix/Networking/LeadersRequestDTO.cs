/*
 * Requests a leaderboard page for application 1, with 100 rows by default.
 */
namespace BelnoRix.Networking
{
  public class LeadersRequestDTO : UserIdentificatorDTO
  {
    public int application = 1;
    public int pageSize = 100;

    public LeadersRequestDTO(MobileServiceUser user)
      : base(user)
    {
    }
  }
}
