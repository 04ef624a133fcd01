/*
 * Login payload carrying the device ID, the app token and the platform code.
 */
namespace BelnoRix.Networking
{
	public class LoginRequestData
	{
		public string deviceID = string.Empty;
		public string appToken = string.Empty;
		public int platform = -1; // Platform
		public int? application = null;

		public LoginRequestData()
		{
		}

		public LoginRequestData(string deviceId, string appToken)
		{
			this.deviceID = deviceId;
			this.appToken = appToken;
			this.platform = (int)Constants.PlatformId;
			// application stays null when the app token is null or empty.
			if (!string.IsNullOrEmpty(appToken))
				application = 1;
		}
	}
}
