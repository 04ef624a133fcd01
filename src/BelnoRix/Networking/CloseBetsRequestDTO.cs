/*
 * Request to close the listed bets for a user. The given ids are copied into an array.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelnoRix.Networking
{
  public class CloseBetsRequestDTO : UserIdentificatorDTO
  {
    public CloseBetsRequestDTO(MobileServiceUser user, IEnumerable<string> betIds)
      : base(user)
    {
      // A null id sequence stays null rather than becoming an empty array.
      ids = betIds != null ? betIds.ToArray() : null;
    }

    public string[] ids { get; set; }
  }
}
