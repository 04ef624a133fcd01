/*
 * Formats coin amounts and fractional race odds for display, and estimates payouts. Odds arrive as
 * numerator/denominator pairs with an optional integer win multiplier, and OddsToString renders
 * them as American, decimal or fractional text. Place odds use win odds for fields under five
 * runners. They use supplied place odds when given, and otherwise derive them by multiplying the
 * win denominator by PlaceOddsDivisor. GCD reduces fractions after that scaling.
 */
using BelnoRix;
using UnityEngine;

namespace BelnoRix
{
	public static class OddsHelper
	{
		/// <summary>
		/// Place odds derived from win odds are one fifth of them, for example 4/1 becoming 4/5.
		/// </summary>
		public const int PlaceOddsDivisor = 5;
		public const int MinPlaceOddsRunnerCount = 5;

		private const string ThousandsTemplate = "{0:0}K";
		private const string MillionsTemplate = "{0:0}M";
		private const string BillionsTemplate = "{0:0}B";
		private const string TrillionsTemplate = "{0:0}T";

		/// <summary>
		/// Amounts below one million are printed in full. Above that, "{0:0}" rounds the scaled
		/// value: 2,345,678 gives 2345.678, shown as "2346K", and 1.5e9 gives "1500M".
		/// </summary>
		public static string CoinsToString(long coins)
		{
			string result;
			if (coins >= 1e15)
			{
				double val = System.Math.Round(coins / 1e12);
				result = string.Format(TrillionsTemplate, val);
			}
			else if (coins >= 1e12)
			{
				double val = coins / 1e9;
				result = string.Format(BillionsTemplate, val);
			}
			else if (coins >= 1e9)
			{
				double val = coins / 1e6;
				result = string.Format(MillionsTemplate, val);
			}
			else if (coins >= 1e6)
			{
				double val = coins / 1e3;
				result = string.Format(ThousandsTemplate, val);
			}
			else
			{
				result = coins.ToString();
			}

			return result;
		}

		public static string CoinsToString(double coins)
		{
			return CoinsToString(RoundCoinsToInt(coins));
		}

		/// <summary>
		/// Rounds with Math.Round's default to-even mode before casting, so 2.5 becomes 2.
		/// </summary>
		public static long RoundCoinsToInt(double coins)
		{
			return (long)System.Math.Round(coins);

		}

		/// <summary>
		/// With fewer than MinPlaceOddsRunnerCount runners the win odds are shown. A place pair of
		/// -1/-1 means no place odds were given, so they are derived from the win odds.
		/// </summary>
		private static string GetPlaceOdds(int winNumerator, int winDenominator, int placeNumerator, int placeDenominator, int winMultiplier, GameSettings.OddsType oddsType, int runnerCount)
		{
			if (runnerCount < MinPlaceOddsRunnerCount)
			{
				return OddsToString(winNumerator, winDenominator, winMultiplier, oddsType);
			}

			if (placeNumerator == -1 && placeDenominator == -1)
			{
				return GetPlaceOdds(winNumerator, winDenominator, winMultiplier, oddsType);
			}

			return OddsToString(placeNumerator, placeDenominator, winMultiplier, oddsType);
		}

		/// <summary>
		/// An unrecognised odds type falls back to fractional.
		/// </summary>
		public static string OddsToString(int numerator, int denominator, int winMultiplier, GameSettings.OddsType oddsType)
		{
			switch (oddsType)
			{
				case GameSettings.OddsType.American:
					return GetAmericanOdds(numerator, denominator, winMultiplier);
				case GameSettings.OddsType.Decimal:
					return GetDecimalOdds(numerator, denominator, winMultiplier);
				case GameSettings.OddsType.Fractional:
					return GetFractionOdds(numerator, denominator, winMultiplier);
			}

			return GetFractionOdds(numerator, denominator, winMultiplier);
		}

		/// <summary>
		/// For fractional output the scaled fraction is reduced: 10/1 gives 10/5, and GCD 5 reduces
		/// it to 2/1, while 4/1 stays 4/5. Other formats take the unreduced pair.
		/// </summary>
		private static string GetPlaceOdds(int numerator, int denominator, int winMultiplier, GameSettings.OddsType oddsType)
		{
			if (oddsType == GameSettings.OddsType.Fractional)
			{
				int gcd = GCD(numerator, denominator * PlaceOddsDivisor);
				if (gcd != 0)
				{
					return OddsToString(numerator / gcd, (denominator * PlaceOddsDivisor) / gcd, winMultiplier, oddsType);
				}
			}

			return OddsToString(numerator, denominator * PlaceOddsDivisor, winMultiplier, oddsType);
		}

		public static string GetPlaceOdds(int winNumerator, int winDenominator, int placeNumerator, int placeDenominator, GameSettings.OddsType oddsType, int runnerCount)
		{
			return GetPlaceOdds(winNumerator, winDenominator, placeNumerator, placeDenominator, 1, oddsType, runnerCount);
		}

		/// <summary>
		/// The sign follows the odds: 3/1 gives "+300", and 1/2 gives "-200" (100 × 2 / 1).
		/// Non-positive input yields an empty string.
		/// </summary>
		private static string GetAmericanOdds(int numerator, int denominator, int winMultiplier)
		{
			if (numerator <= 0 || denominator <= 0 || winMultiplier <= 0)
			{
				return string.Empty;
			}

			if (winMultiplier != 1)
			{
				// Example: 3/4 with multiplier 2 gives gcd(6,4)=2, so numerator becomes (3*2)/2=3
				// and denominator 2, i.e. 3/2.
				int gcd = GCD(numerator * winMultiplier, denominator);
				if (gcd != 0)
				{
					numerator = numerator * winMultiplier / gcd;
					denominator /= gcd;
				}
			}

			if (numerator >= denominator)
			{
				return string.Format("+{0:0}", 100f * numerator / denominator);
			}

			return string.Format("-{0:0}", 100f * denominator / numerator);
		}

		/// <summary>
		/// Adds the returned stake and then applies the multiplier: 3/1 gives 4.00, and with a
		/// multiplier of 2 it gives 8.00.
		/// </summary>
		private static string GetDecimalOdds(int numerator, int denominator, int winMultiplier)
		{
			if (numerator <= 0 || denominator <= 0 || winMultiplier <= 0)
			{
				return string.Empty;
			}

			return ((numerator / (float)denominator + 1) * winMultiplier).ToString("0.00");
		}

		/// <summary>
		/// Non-positive input yields an empty string. With no multiplier the fraction is printed as
		/// given, unreduced.
		/// </summary>
		private static string GetFractionOdds(int numerator, int denominator, int winMultiplier)
		{
			if (numerator <= 0 || denominator <= 0 || winMultiplier <= 0)
			{
				return string.Empty;
			}

			if (winMultiplier != 1)
			{
				int gcd = GCD(numerator * winMultiplier, denominator);
				if (gcd != 0)
				{
					numerator = numerator * winMultiplier / gcd;
					denominator /= gcd;
				}
			}

			return string.Format("{0}/{1}", numerator, denominator);
		}

		/// <summary>
		/// The total return, including the stake. Only the odds and stake are range-checked, so a
		/// multiplier of 0 gives 0.
		/// </summary>
		private static double GetEstimatedWin(int numerator, int denominator, float stake, int winMultiplier)
		{
			if (numerator <= 0 || denominator <= 0 || stake <= 0)
			{
				return 0;
			}
							
			return (numerator / (double)denominator + 1) * stake * winMultiplier;
		}

		/// <summary>
		/// The same rules as the place odds text, using the literal 5: with stake 10 and win 4/1 in
		/// a large field, the derived 4/5 returns (0.8 + 1) × 10 = 18.
		/// </summary>
		public static double GetEstimatedPlaceWin(int winNumerator, int winDenominator, int placeNumerator, int placeDenominator, float stake, int winMultiplier, int runnerCount)
		{
			if (runnerCount < 5)
			{
				return GetEstimatedWin(winNumerator, winDenominator, stake, winMultiplier);
			}

			if (placeNumerator == -1 && placeDenominator == -1)
			{
				return GetEstimatedWin(winNumerator, winDenominator * PlaceOddsDivisor, stake, winMultiplier);
			}

			return GetEstimatedWin(placeNumerator, placeDenominator, stake, winMultiplier);
		}

		public static double GetEstimatedPlaceWin(int winNumerator, int winDenominator, int placeNumerator, int placeDenominator, float stake, int runnerCount)
		{
			return GetEstimatedPlaceWin(winNumerator, winDenominator, placeNumerator, placeDenominator, stake, 1, runnerCount);
		}

		/// <summary>
		/// Euclid's algorithm on absolute values: GCD(6,4) goes to (4,2), then (2,0), and returns
		/// 2. GCD(0,0) returns 0, which is why callers check for zero before dividing.
		/// </summary>
		public static int GCD(int a, int b)
		{
			a = Mathf.Abs(a);
			b = Mathf.Abs(b);

			while (b > 0)
			{
				int rem = a % b;
				a = b;
				b = rem;
			}
			return a;
		}
	}
}
