/*
 * Requests scores for friends by their social ids, with application fixed to 1 by default.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelnoRix.Networking
{
  public class FriendsScoreRequestDTO : UserIdentificatorDTO
  {
    public string[] appIdentifiers;
    public int application = 1;

    public FriendsScoreRequestDTO(MobileServiceUser user, IEnumerable<string> friendsSocialIdList)
      : base(user)
    {
      // A null id list gives a null array.
      appIdentifiers = friendsSocialIdList != null ? friendsSocialIdList.ToArray() : null;
    }
  }
}
