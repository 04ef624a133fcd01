
/*
 * Base request for one sport event. It adds the event key, wrapped in a SportEventKeyDTO, to the
 * user identification.
 */
namespace BelnoRix.Networking
{
  public class SportEventRequestDTO : UserIdentificatorDTO
  {
    public SportEventRequestDTO(MobileServiceUser user, ISportEventKey eventKey)
      : base(user)
    {
      eventID = new SportEventKeyDTO(eventKey);
    }

    public SportEventKeyDTO eventID { get; set; }
  }
}
