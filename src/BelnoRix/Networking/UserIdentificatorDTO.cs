/*
 * Base for requests that identify the caller by access token, device id and platform number.
 */
namespace BelnoRix.Networking
{
  public class UserIdentificatorDTO
  {
    public string accessToken = string.Empty;
    public string deviceID = string.Empty;
    public int platform = -1;

    public UserIdentificatorDTO(string authenticationToken, string deviceId, int platformId)
    {
      accessToken = authenticationToken;
      deviceID = deviceId;
      platform = platformId;
    }

    /// <summary>
    /// A null user sends a null access token, which replaces the empty default. The device id and
    /// platform always come from Constants.
    /// </summary>
    public UserIdentificatorDTO(MobileServiceUser user)
      : this(
        user != null ? user.token : null, Constants.DeviceUniqueIdentifier, (int) Constants.PlatformId)
    {
    }
  }
}
