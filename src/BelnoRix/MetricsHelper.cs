/*
 * Converts distances between centimetres and display strings in metric or imperial units. The int
 * overload formats centimetres, while the string overload parses text and returns whole metres.
 * Unknown MetricSystemType values fall back to imperial in both overloads.
 */
using UnityEngine;

namespace BelnoRix
{
	public static class MetricsHelper
	{
		public const int CmPerMetr = 100;
		public const float CmPerYard = 91.44f;
		public const int YardPerFur = 220;
		public const int FurPerMile = 8;

		public static string GetMetrics(int cm, GameSettings.MetricSystemType metricSystemType, bool simple = false)
		{
			switch (metricSystemType)
			{
				case GameSettings.MetricSystemType.Imperial:
					return GetImperialMetrics(cm, simple);
				case GameSettings.MetricSystemType.Metric:
					return GetMetricMetrics(cm, simple);
				default:
					return GetImperialMetrics(cm, simple);
			}
		}

		static string GetImperialMetrics(int cm, bool simple)
		{
			if (simple)
			{
				return Mathf.RoundToInt((float)cm / CmPerYard) + " yd";
			}

			int jail, restYard;
			// 1760 is yards per mile. Example: 200000 cm rounds to 2187 yd, which splits into 1 mi
			// and 427 yd, then into 1 fur and 207 yd, giving "1 mi 1 fur 207 yd". Simple mode
			// gives "2187 yd".
			GetMetricsWithRest(Mathf.RoundToInt(cm / CmPerYard), 1760, out jail, out restYard);
			var mi = jail;
			GetMetricsWithRest(restYard, YardPerFur, out jail, out restYard);
			var fur = jail;
			var yd = restYard;

			// Zero parts are left out, so a distance under half a yard gives an empty string.
			var result = string.Empty;
			if (mi > 0)
			{
				result += mi + " mi ";
			}
			if (fur > 0)
			{
				result += fur + " fur ";
			}
			if (yd > 0)
			{
				result += yd + " yd ";
			}
			return result.Trim();
		}

		static void GetMetricsWithRest(int value, int ratio, out int subMetrics, out int restMetrics)
		{
			subMetrics = value / ratio;
			restMetrics = value % ratio;
		}

		static string GetMetricMetrics(int cm, bool simple)
		{
			return ((float)cm / CmPerMetr).ToString("0 m");
		}

		public static int GetMetrics(string value, GameSettings.MetricSystemType metricSystemType)
		{
			switch (metricSystemType)
			{
				case GameSettings.MetricSystemType.Imperial:
					return GetMetricMetrics(value);
				case GameSettings.MetricSystemType.Metric:
					return ParseMeters(value);
				default:
					return GetMetricMetrics(value);
			}
		}

		public static int GetMetricMetrics(string imperialValue)
		{
			// Spaces are removed and unit words shortened so each number is followed by a
			// one-letter unit. Example: "1 mile 2 furlong 3 yd" becomes "1m2f3yd", which adds
			// 160934.4, 40233.6 and 274.32 cm. The final 'd' then meets an empty number and stops
			// the loop, and 201442.32 cm is returned as 2014 m.
			imperialValue = imperialValue
				.Replace(" ", string.Empty)
				.Replace("mile", "m")
				.Replace("furlong", "f")
				.Replace("fur", "f");
			var result = 0f;
			var lastPosition = 0;
			for (var i = 0; i < imperialValue.Length; i++)
			{
				if (!char.IsLetterOrDigit(imperialValue[i]))
				{
					break;
				}
				if (char.IsDigit(imperialValue[i]))
				{
					continue;
				}
				int value;
				if (int.TryParse(imperialValue.Substring(lastPosition, i - lastPosition), out value))
				{
					if (imperialValue[i] == 'm')
					{
						result += CmPerMetr * 1609.344f * value;
					}
					else if (imperialValue[i] == 'f')
					{
						result += CmPerMetr * 201.168f * value;
					}
					else if (imperialValue[i] == 'y')
					{
						result += CmPerYard * value;
					}
				}
				else
				{
					break;
				}
				lastPosition = i + 1;
			}
			// A result near zero, from empty or unparsable text, logs a warning and returns 0.
			if (Mathf.Abs(result) <= 0.001f)
			{
				Debug.LogWarning("Failed to calculate imperialValue distance");
				return 0;
			}
			return Mathf.RoundToInt(result / 100f);
		}

		public static int ParseMeters(string metersStr)
		{
			metersStr = metersStr.Replace(" ", string.Empty);
			// Returns the digits before the first letter; for example, "150 m" gives 150. Text
			// with no unit letter runs past the loop and returns 0.
			for (var i = 0; i < metersStr.Length; i++)
			{
				if (!char.IsLetterOrDigit(metersStr[i]))
				{
					break;
				}
				if (char.IsDigit(metersStr[i]))
				{
					continue;
				}
				int value;
				if (int.TryParse(metersStr.Substring(0, i), out value))
				{
					return value;
				}
				break;
			}
			Debug.LogWarning("Failed to calculate imperialValue distance");
			return 0;
		}

		public static float GetImperialMetricsInMiles(int cm)
		{
			return cm / 160934.4f;
		}
	}
}
