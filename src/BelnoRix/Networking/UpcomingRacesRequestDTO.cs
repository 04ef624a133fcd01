/*
 * Requests upcoming races for the given sport event types, sent as integers.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelnoRix.Networking
{
  public class UpcomingRacesRequestDTO : UserIdentificatorDTO
  {
    public UpcomingRacesRequestDTO(MobileServiceUser user, IEnumerable<SportEventType> sportEventTypes)
      : base(user)
    {
      // A null type sequence gives null. Otherwise each enum value is cast to int, in order.
      eventTypes = sportEventTypes != null
        ? (from e in sportEventTypes select (int) e).ToArray()
        : null;
    }

    public int[] eventTypes { get; set; }
  }
}
