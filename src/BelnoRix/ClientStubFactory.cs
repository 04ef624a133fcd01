/*
 * Builds a stub client instead of the live one. It takes the same injected services and tables as
 * the live factory, plus two raw text payloads read from the first row of the constants table.
 * Injection must finish before GetClient is called.
 */
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Networking;

namespace BelnoRix
{
  public class ClientStubFactory : IClientFactory
  {
    [Inject]
    public IPlayer Player { get; set; }

    [Inject]
    public Constants Constants { get; set; }

    [Inject]
    public IHPTablesManager Tables { get; set; }

    [Inject]
    public MiscData MiscData { get; set; }

    [Inject]
    public AWData AWData { get; set; }

    public IBelnoRixClient GetClient()
    {
      // Only the first constants row is used. FirstOrDefault gives null on an empty table, so that
      // case needs no exception handling.
      var constants = Tables.GetTable<ConstantsTable>().Data.FirstOrDefault();
      // A missing row or a missing asset gives an empty string, not null, so the stub always gets
      // a non-null payload.
      var encodedData = constants != null && constants.TestData != null ? constants.TestData.text : string.Empty;
      var racecourseContextsRawData = constants != null && constants.RacecourseContextsData != null
        ? constants.RacecourseContextsData.text
        : string.Empty;

      // The first two arguments are the raw test data and the racecourse-context data. The rest
      // match the live factory's arguments in the same order.
      return new BelnoRixClientStub(encodedData, racecourseContextsRawData,
        Player, MiscData, AWData, Constants, Tables.GetTable<RacecourseTable>(), Tables.GetTable<BetTable>(),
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
