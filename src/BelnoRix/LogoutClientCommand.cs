/*
 * Logs the client out at once, with no connection check or callbacks.
 */
namespace BelnoRix
{
	public class LogoutClientCommand : ClientCommand
	{
		protected override bool ExecuteCommand()
		{
			BelnoRixClient.Logout ();
			
			return true;
		}
	}
}
