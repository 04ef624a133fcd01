/*
 * Response wrapper holding an array of friend score entries.
 */
namespace BelnoRix.Networking
{
	public class FriendScoreResponseDTO
	{
		public FriendScoreResponseData[] data;
	}
}
