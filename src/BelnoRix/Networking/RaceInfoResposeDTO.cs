/*
 * Race info response whose whole payload is the single data string.
 */
namespace BelnoRix.Networking
{
  public class RaceInfoResposeDTO
  {
    public string data;
  }
}
