// Stand-in for the RTL text fixer (RTLService.RTL): left-to-right text needs no fixing, so it is returned unchanged.
namespace RTLService
{
	public static class RTL
	{
		public enum NumberFormat
		{
			English,
			USE_NUMBER_RANGES
		}

		public static string Convert(string text, NumberFormat numberFormat = NumberFormat.English, bool keepNumbers = false)
		{
			return text;
		}
	}
}
