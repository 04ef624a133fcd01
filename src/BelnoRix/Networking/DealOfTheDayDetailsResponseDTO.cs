/*
 * Holds the daily deal's coin pack key, multiplier and duration. The raw response maps onto a
 * read-only model, built from the response or from separate values.
 */
using UnityEngine;

namespace BelnoRix.Networking
{
  public class DealOfTheDayDetailsResponseDTO
  {
    public string dailyDealCoinsPack { get; set; }
    public uint dailyDealCoinsMultiplier { get; set; }
    public uint dailyDealDuration { get; set; }
  }

  public class DealOfTheDayDetailsData
  {
    public DealOfTheDayDetailsData(DealOfTheDayDetailsResponseDTO dto)
    {
      // A null response skips Update, so the key stays null and both numbers stay 0.
      if (dto != null)
        Update(dto.dailyDealCoinsPack, dto.dailyDealCoinsMultiplier, dto.dailyDealDuration);
    }

    public DealOfTheDayDetailsData(string coinsPack, uint coinsMultiplier, uint duration)
    {
      Update(coinsPack, coinsMultiplier, duration);
    }

    /// <summary>
    /// Both constructors set all three values through this one method.
    /// </summary>
    private void Update(string coinsPack, uint coinsMultiplier, uint duration)
    {
      CoinsPackKey = coinsPack;
      CoinsMultiplier = coinsMultiplier;
      Duration = duration;
    }

    public string CoinsPackKey { get; private set; }
    public uint CoinsMultiplier { get; private set; }
    public uint Duration { get; private set; }
  }
}
