/*
 * Table serializer with two more load paths: LoadInPlay takes a date-time provider and a group
 * name, LoadWithTag a tag; both return a bool and take a transaction holder.
 */
using UnityLibrary.Serialization;
using UnityLibrary.Network;

namespace BelnoRix
{
    public interface IRaceTableSerializable : ITableDataSerializable
    {
        bool LoadInPlay(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder, IDateTimeProvider dateTimeProvider, string group);
        bool LoadWithTag(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder, string tag);
    }
}
