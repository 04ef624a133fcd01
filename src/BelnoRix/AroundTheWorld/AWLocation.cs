// The game's own Around the World location (missing from the sources): the payload of
// AWLocationSelectedSignal; nothing reads its fields.
namespace BelnoRix.AroundTheWorld
{
	public class AWLocation
	{
	}
}
