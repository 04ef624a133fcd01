/*
 * Parses a JSON stream into a token tree and keeps a stack of tokens whose last entry is the
 * current value. GoInto pushes a child, GoOut pops it, and every Read* call and key check looks
 * only at the current object. The Load and LoadSerializable helpers enter a child, run a callback,
 * and pop back to the parent even if the callback throws or leaves the stack deeper. Writing
 * starts from a fresh root object, adds values and array items through the same stack, and
 * serializes the root in EndWriting. Only one transaction is held at a time, and handlers can be
 * added only while it is unfinished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UnityLibrary.Serialization
{
    /// <summary>
    /// IControlledDataSerializer over JSON. Reading parses the whole stream into a tree and walks it
    /// with a cursor (the path from the root to the current value); writing builds a tree that
    /// EndWriting writes out. Handlers added while a transaction is open run on its Commit (success,
    /// then committed handlers) or Rollback (fail, then rolled-back handlers); the transaction
    /// outlives EndReading, so a serializer can go back to its pool before the commit.
    /// </summary>
    public class JsonStreamDataSerializer : IControlledDataSerializer
    {
        /// <summary>
        /// Cursor stack: index 0 is the root and the last entry is the value that reads and writes
        /// act on. Between sessions it is empty, so Current is null and every named read fails.
        /// </summary>
        private readonly List<JToken> path = new List<JToken>();
        /// <summary>
        /// The latest transaction. It is kept after Commit or Rollback, so handlers are refused
        /// until BeginTranaction replaces it.
        /// </summary>
        private Transaction transaction;

        private JToken Current
        {
            get { return path.Count > 0 ? path[path.Count - 1] : null; }
        }

        #region IControlledDataSerializer
        public bool BeginReading(StreamReader reader)
        {
            // Clears any earlier cursor first, so a pooled serializer never starts inside the
            // previous document, even when this call returns false.
            path.Clear();
            if (reader == null)
            {
                return false;
            }
            try
            {
                // Dates stay strings, so a date-like value reads back exactly as sent.
                using (var json = new JsonTextReader(reader) { DateParseHandling = DateParseHandling.None, CloseInput = false })
                {
                    // The parsed value becomes the single path entry, the root. An empty text
                    // makes ReadFrom throw a JsonReaderException, which ends in the false branch
                    // below.
                    path.Add(JToken.ReadFrom(json));
                }
                return true;
            }
            catch (JsonException ex)
            {
                Debug.LogWarningFormat("JsonStreamDataSerializer failed to read data due to error: '{0}'", ex.Message);
                return false;
            }
        }

        public void EndReading()
        {
            path.Clear();
            // Drops only this reference; a transaction object already handed to a caller can still
            // be committed or rolled back and runs its handlers.
            transaction = null;
        }

        public bool BeginWriting()
        {
            path.Clear();
            // Every writing session starts from an empty object root, which Save(serializables,
            // name) may turn into an array.
            path.Add(new JObject());
            return true;
        }

        public bool EndWriting(StreamWriter writer)
        {
            if (writer == null || path.Count == 0)
            {
                return false;
            }
            // Only the root is written, compact, whatever the cursor depth is. Because path is
            // cleared afterwards, a second EndWriting returns false.
            writer.Write(path[0].ToString(Formatting.None));
            writer.Flush();
            path.Clear();
            return true;
        }
        #endregion

        #region IDataSerializeTransactionHolder
        public IDataSerializeTransaction BeginTranaction()
        {
            // Only one unfinished transaction is allowed; a nested begin gets null and must not
            // commit or roll back the outer one.
            if (transaction != null && !transaction.IsFinished)
            {
                return null;
            }
            // A new transaction replaces a finished one, so from now on handlers go to the new
            // lists.
            return transaction = new Transaction();
        }

        public bool AddTrSuccessHandler(Action onSuccess)
        {
            return AddHandler(onSuccess, t => t.Success);
        }

        public bool AddTrFailHandler(Action onFail)
        {
            return AddHandler(onFail, t => t.Fail);
        }

        public bool AddTrCommitedHandler(Action onCommited)
        {
            return AddHandler(onCommited, t => t.Commited);
        }

        public bool AddTrRollbackedHandler(Action onRollbacked)
        {
            return AddHandler(onRollbacked, t => t.Rollbacked);
        }

        private bool AddHandler(Action handler, Func<Transaction, List<Action>> list)
        {
            // Without an open transaction the handler is refused with false; it is not run at
            // once.
            if (handler == null || transaction == null || transaction.IsFinished)
            {
                return false;
            }
            list(transaction).Add(handler);
            return true;
        }
        #endregion

        #region IReadDataSerializer
        public int ArrayLength
        {
            get
            {
                var current = Current;
                // Example: [1,2] gives 2, a JSON null gives 0, and an object, a number or an empty
                // cursor gives -1.
                return current is JArray ? ((JArray)current).Count : current != null && current.Type == JTokenType.Null ? 0 : -1;
            }
        }

        public bool ContainsKey(string name)
        {
            JToken token;
            // True even for a key whose value is JSON null; ContainsNotNullValueForKey excludes
            // those.
            return TryGet(name, out token);
        }

        public bool ContainsNotNullValueForKey(string name)
        {
            JToken token;
            return TryGet(name, out token) && token.Type != JTokenType.Null;
        }

        public bool GoInto(string name)
        {
            JToken token;
            if (!TryGet(name, out token))
            {
                return false;
            }
            // Any child is entered, not only objects and arrays. Named reads under a scalar then
            // fail, because TryGet needs a JObject.
            path.Add(token);
            return true;
        }

        public bool GoInto(int index, string debugName)
        {
            var array = Current as JArray;
            // Fails on an out-of-range index, or when the current value is no array, and leaves
            // the cursor where it was.
            if (array == null || index < 0 || index >= array.Count)
            {
                return false;
            }
            path.Add(array[index]);
            return true;
        }

        public bool GoOut(string debugName)
        {
            // The root is never left.
            if (path.Count <= 1)
            {
                return false;
            }
            path.RemoveAt(path.Count - 1);
            return true;
        }

        public T ReadFromSerializer<T>(string name, ref bool success, bool throwExceptionIfMissing = false)
        {
            // Never optional: a missing key either throws KeyNotFoundException (when asked) or
            // logs, clears success and returns default(T).
            return Read(name, ref success, false, default(T), throwExceptionIfMissing);
        }

        public int ReadIntFromSerializer(string name, ref bool success, bool isOptional = false, int defaultValue = 0)
        {
            return Read(name, ref success, isOptional, defaultValue, false);
        }

        public uint ReadUIntFromSerializer(string name, ref bool success, bool isOptional = false, uint defaultValue = 0)
        {
            return Read(name, ref success, isOptional, defaultValue, false);
        }

        public long ReadLongFromSerializer(string name, ref bool success, bool isOptional = false, long defaultValue = 0)
        {
            return Read(name, ref success, isOptional, defaultValue, false);
        }

        public float ReadFloatFromSerializer(string name, ref bool success, bool isOptional = false, float defaultValue = 0)
        {
            return Read(name, ref success, isOptional, defaultValue, false);
        }

        public string ReadStringFromSerializer(string name, ref bool success, bool isOptional = false, string defaultValue = null)
        {
            return Read(name, ref success, isOptional, defaultValue, false);
        }

        public bool ReadBool(string name, ref bool success, bool isOptional = false, bool defaultValue = false)
        {
            return Read(name, ref success, isOptional, defaultValue, false);
        }

        public bool Load(string name, Func<IReadDataSerializer, bool> load)
        {
            // The name is ignored and the cursor is not moved; load reads the current value.
            return load != null && load(this);
        }

        public bool Load(IReadDataSerializable serializable, string name)
        {
            // Goes through LoadSerializable, so a non-null name enters that child and comes back
            // to the parent after loading.
            return serializable != null && LoadSerializable(name, s => serializable.Load(s));
        }

        public bool LoadSerializable(string name, Func<IDataSerializer, bool> load)
        {
            if (load == null)
            {
                return false;
            }
            if (name == null)
            {
                // A null name runs load at the current position, without moving the cursor or
                // restoring it afterwards.
                return load(this);
            }
            if (!GoInto(name))
            {
                Debug.LogWarningFormat("JsonStreamDataSerializer failed to find '{0}'", name);
                return false;
            }
            return LoadAndGoOut(load, name);
        }

        public bool LoadSerializable(int index, Func<IDataSerializer, bool> load, string debugName)
        {
            if (load == null || !GoInto(index, debugName))
            {
                Debug.LogWarningFormat("JsonStreamDataSerializer failed to find '{0}' item #{1}", debugName, index);
                return false;
            }
            return LoadAndGoOut(load, debugName);
        }

        private bool LoadAndGoOut(Func<IDataSerializer, bool> load, string debugName)
        {
            // depth includes the entered child, so depth - 1 is the child's index in path.
            var depth = path.Count;
            try
            {
                return load(this);
            }
            finally
            {
                // Back to the parent of the entered value, whatever the loader left behind.
                if (path.Count >= depth)
                {
                    // Example: with depth 3 and a loader that left 5 entries, indices 2 to 4 are
                    // removed, leaving the 2 entries up to the parent. If the loader already went
                    // out past the child (fewer than depth entries), nothing is removed.
                    path.RemoveRange(depth - 1, path.Count - depth + 1);
                }
            }
        }

        private bool TryGet(string name, out JToken token)
        {
            token = null;
            var obj = Current as JObject;
            // Only an object has keys: in an array, a scalar or an empty cursor every named lookup
            // fails. Keys must match exactly as given.
            return obj != null && name != null && obj.TryGetValue(name, out token);
        }

        private T Read<T>(string name, ref bool success, bool isOptional, T defaultValue, bool throwIfMissing)
        {
            JToken token;
            if (!TryGet(name, out token))
            {
                if (isOptional)
                {
                    // A missing optional key returns the caller's default and leaves success
                    // untouched.
                    return defaultValue;
                }
                if (throwIfMissing)
                {
                    throw new KeyNotFoundException(string.Format("JsonStreamDataSerializer: '{0}' is missing", name));
                }
                return Fail(name, "it is missing", defaultValue, ref success);
            }
            // A JSON null gives the default without failing when the read is optional or T accepts
            // null. For example, ReadStringFromSerializer on null returns defaultValue even when
            // not optional, while a non-optional int goes on to conversion.
            if (token.Type == JTokenType.Null && (isOptional || default(T) == null))
            {
                return defaultValue;
            }
            try
            {
                // A value that Json.NET cannot convert to T lands in the catch, which clears
                // success and returns defaultValue.
                return token.ToObject<T>();
            }
            catch (Exception ex)
            {
                return Fail(name, ex.Message, defaultValue, ref success);
            }
        }

        private static T Fail<T>(string name, string reason, T defaultValue, ref bool success)
        {
            Debug.LogWarningFormat("JsonStreamDataSerializer failed to read '{0}' as {1} due to {2}", name, typeof(T).Name, reason);
            // success is only ever set to false here, so one flag can gather the result of many
            // reads.
            success = false;
            return defaultValue;
        }
        #endregion

        #region IDataSerializer
        public bool WriteToSerializer<T>(string name, T value, ref bool success)
        {
            var obj = Current as JObject;
            if (obj == null || name == null)
            {
                // Writing outside an object (an array or no session) fails and clears success; the
                // assignment also supplies the false return value.
                return success = false;
            }
            try
            {
                // Assigning by key replaces an earlier value of the same name. A null value
                // becomes an explicit JSON null, not an absent key.
                obj[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarningFormat("JsonStreamDataSerializer failed to write '{0}' due to {1}", name, ex.Message);
                return success = false;
            }
        }

        public bool Save(string name, Func<IDataSerializer, bool> save)
        {
            // As with Load, name is ignored and save writes into the current value.
            return save != null && save(this);
        }

        public bool Save(IEnumerable<IDataSerializable> serializables, string name)
        {
            var array = Current as JArray;
            if (array == null)
            {
                // An empty object (a fresh root or value) becomes the array.
                var obj = Current as JObject;
                // Only an empty object may be converted, so data already written here is never
                // dropped. A non-empty object returns false before any item is saved.
                if (obj == null || obj.Count > 0)
                {
                    return false;
                }
                array = new JArray();
                if (obj.Parent != null)
                {
                    // A nested object is swapped inside its parent. The root has no parent and
                    // lives only in path, so replacing the cursor entry below is enough for
                    // EndWriting.
                    obj.Replace(array);
                }
                path[path.Count - 1] = array;
            }
            var ok = true;
            // A null sequence leaves an empty array and returns true.
            foreach (var serializable in serializables ?? new IDataSerializable[0])
            {
                var item = new JObject();
                array.Add(item);
                path.Add(item);
                try
                {
                    // Each serializable writes into its own new item object. A null entry or a
                    // failing Save still leaves its item in the array but makes the result false,
                    // and later items are still saved.
                    ok = serializable != null && serializable.Save(this) && ok;
                }
                finally
                {
                    // The item is popped even if Save throws, so the cursor is back on the array.
                    path.RemoveAt(path.Count - 1);
                }
            }
            return ok;
        }
        #endregion

        private class Transaction : IDataSerializeTransaction
        {
            public readonly List<Action> Success = new List<Action>();
            public readonly List<Action> Fail = new List<Action>();
            public readonly List<Action> Commited = new List<Action>();
            public readonly List<Action> Rollbacked = new List<Action>();

            public bool IsFinished { get; private set; }

            public bool Commit()
            {
                return Finish(Success, Commited);
            }

            public bool Rollback()
            {
                return Finish(Fail, Rollbacked);
            }

            private bool Finish(List<Action> first, List<Action> then)
            {
                if (IsFinished)
                {
                    return false;
                }
                // Marked finished before any handler runs, so a handler that calls Commit or
                // Rollback again, or adds handlers, is refused.
                IsFinished = true;
                // Every first-stage handler runs before any second-stage one; an exception in a
                // handler stops the remaining ones, and the transaction stays finished.
                first.ForEach(a => a());
                then.ForEach(a => a());
                return true;
            }
        }
    }
}
