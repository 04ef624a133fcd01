/*
 * Player model contract with enums for coin sources and player status. Coins can be added through
 * a transaction: AddCoinsTransaction returns an int id that RollbackAddCoinsTransaction or
 * CommitAddCoinsTransaction later takes, and CoinsAddTransactionRollback reports a rollback by an
 * int. The player serializes through IDataSerializable and reads back through Load with a
 * transaction holder.
 */
using System;
using UnityLibrary.Debuging;
using UnityLibrary.Network;
using UnityLibrary.Serialization;

namespace BelnoRix
{
    public enum PlayerCoinsSource
    {
        /// <summary>
        /// Explicit values 0 to 7 keep each source's number fixed even if members are reordered.
        /// </summary>
        DailyBonus = 0,
        BetsClose = 1,
        CoinStore = 2,
        LevelUp = 3,
        WelcomeBonus = 4,
        LikeBonus = 5,
        MoneyBox = 6,
        DealOfTheDay = 7
    }

    public enum PlayerStatus
    {
        Invalid = 0,
        Valid = 1,
        PreloginUndefined = 2,
        /// <summary>
        /// Passenger, NotLoggedIn, Anonymous and Guest take implicit values 3, 4, 5 and 6, counting
        /// on from PreloginUndefined = 2.
        /// </summary>
        Passenger,
        NotLoggedIn,
        Anonymous,
        Guest
    }

    public interface IPlayer : IDataSerializable, IGuiDebug, IReadDataSerializable
    {
        event Action<long> LackOfCoins;
        event Action Changed;
        event Action<int, long, PlayerCoinsSource> CoinsAdded;
        event Action<int> CoinsAddTransactionRollback;

        string Id { get; }
        string Name { get; }
        long TotalCoins { get; }
        uint Level { get; }
        long Experience { get; }
        PlayerStatus PlayerStatus { get; }
        int BonusIndex { get; }
        DateTime DealOfTheDayEndTime { get; }
        DateTime NextBonusCollectTime { get; }

        int AddCoinsTransaction(long coinsAmount, PlayerCoinsSource coinsSource);
        void RollbackAddCoinsTransaction(int transactionId);
        bool CommitAddCoinsTransaction(int transactionId);

        void CollectBonus(IDateTimeProvider dateTimeProvider);
        void MarkDealOfTheDayAsUsed(IDateTimeProvider dateTimeProvider);
        void CollectWellcomeBonus(long coinCount);

        /// <summary>
        /// Returns a bool, unlike AddCoins, so this is the only coin call here whose outcome the
        /// caller can check.
        /// </summary>
        bool TakeCoins(long amount);
        void AddCoins(long amount);
        void Reset();
        bool Load(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder);
    }
}
