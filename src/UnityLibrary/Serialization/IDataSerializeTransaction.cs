/*
 * A serialization transaction that is committed or rolled back, and a holder that begins one and
 * registers success, fail, commit and rollback handlers, each registration returning a bool.
 */
using System;

namespace UnityLibrary.Serialization
{
    public interface IDataSerializeTransaction
    {
        bool Commit();
        bool Rollback();
    }

    public interface IDataSerializeTransactionHolder
    {
        IDataSerializeTransaction BeginTranaction();

        bool AddTrSuccessHandler(Action onSuccess);
        bool AddTrFailHandler(Action onFail);
        bool AddTrCommitedHandler(Action onCommited);
        bool AddTrRollbackedHandler(Action onRollbacked);
    }
}
