/*
 * Holds a user's token and customer ID for request DTOs.
 */
namespace BelnoRix.Networking
{
	public class MobileServiceUser
	{
		public string token { get; set; }
		public string customerID { get; set; }
	}
}
