/*
 * Request that registers a push notification token for the user, sent in data.
 */
namespace BelnoRix.Networking
{
  public class DefinePushNotificationsTokenRequestDTO : UserIdentificatorDTO
  {
    public string data;

    public DefinePushNotificationsTokenRequestDTO(MobileServiceUser user, string token)
      : base(user)
    {
      data = token;
    }
  }
}
