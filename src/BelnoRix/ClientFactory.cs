/*
 * Builds the live networking client from injected player, constants, misc and AW data, plus tables
 * taken from the table manager. All injected properties must be set before GetClient runs, because
 * it reads each of them. Every call builds a new Client.
 */
using System.Collections.Generic;
using BelnoRix.Networking;
using UnityLibrary.Tables;

namespace BelnoRix
{
  public class ClientFactory : IClientFactory
  {
    [Inject]
    public IPlayer Player { get; set; }

    [Inject]
    public Constants Constants { get; set; }

    [Inject]
    public MiscData MiscData { get; set; }

    [Inject]
    public AWData AWData { get; set; }

    [Inject]
    public IHPTablesManager Tables { get; set; }

    public IBelnoRixClient GetClient()
    {
      // Race and competitor tables are grouped per sport into one map with four entries: horse
      // racing, greyhounds, trotting and jumping. The client can then pick the pair that matches
      // an event's type.
      return new Client(Player, MiscData, AWData, Constants, Tables.GetTable<RacecourseTable>(), Tables.GetTable<BetTable>(),
        Tables.GetTable<JackpotEventTable>(), Tables.GetTable<BingoCardTable>(), Tables.GetTable<JockeyTable>(),
        Tables.GetTable<TrainerTable>(), Tables.GetTable<PlayerLevelTable>(), Tables.GetTable<CoinPackTable>(),
        Tables.GetTable<RacecourseContextTable>(), Tables.GetTable<AssetBundleTable>(),
        new Dictionary<SportEventType, ClientBase.SportEventDataSerializables>
        {
          {
            SportEventType.HorseRacing,
            new ClientBase.SportEventDataSerializables(Tables.GetTable<HorseRaceTable>(),
              Tables.GetTable<HorseCompetitorTable>())
          },
          {
            SportEventType.Greyhounds,
            new ClientBase.SportEventDataSerializables(Tables.GetTable<DogRaceTable>(),
              Tables.GetTable<DogCompetitorTable>())
          },
          {
            SportEventType.Trotting,
            new ClientBase.SportEventDataSerializables(Tables.GetTable<TrottingRaceTable>(),
              Tables.GetTable<TrottingCompetitorTable>())
          },
          {
            SportEventType.Jumping,
            new ClientBase.SportEventDataSerializables(Tables.GetTable<JumpsRaceTable>(),
              Tables.GetTable<JumpsCompetitorTable>())
          }
        });
    }
  }
}
