
/*
 * Logs in with the device identifier and the social access token, calling the social Login first
 * if the token has expired. No callbacks are passed.
 */
namespace BelnoRix
{
	public class LoginClientCommand : ClientCommand
	{
		[Inject]
		public UnityLibrary.SocialService.IGuiSocialService SocialService { get; set; }
		
		protected override bool ExecuteCommand()
		{
			if(SocialService.IsAccessTokenExpired)
			{
				SocialService.Login ();
			}
			
			BelnoRixClient.Login(Constants.DeviceUniqueIdentifier, SocialService.AccessToken, null, null);
			
			return true;
		}
	}
}
