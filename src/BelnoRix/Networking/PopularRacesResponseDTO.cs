/*
 * Response carrying a type code and an array of event keys.
 */
namespace BelnoRix.Networking
{
	public class PopularRacesResponseDTO
	{
		public short type { get; set; } 
		public SportEventKeyDTO[] events;
	}

}
