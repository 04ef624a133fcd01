/*
 * Registers tables as records of its own base table and resolves them by table type, by record
 * info type or by id, so callers can fetch records from whichever table holds them. Lookups by
 * type search the registered tables once and cache the outcome, null included, in two
 * dictionaries, so a later call never searches again. The nested sender lets a caller subscribe to
 * table changes or to actions, attach callbacks, and fire those callbacks at most once per frame.
 * Validate fires them if any subscribed table loaded after the last notification.
 */
namespace UnityLibrary.Tables
{
    using UnityLibrary.Additions;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;

    public class TableContainer : ScriptableObjectTable<BaseTableRecord, BaseTableRecord.Info>, ITableContainer
    {
        /// <summary>
        /// Cache from record info type to its table, filled by GetTableForRecordInfoType; a null
        /// entry records a failed lookup.
        /// </summary>
        private Dictionary<Type, BaseTable> recordInfoTypeMap = new Dictionary<Type, BaseTable>();
        /// <summary>
        /// Cache keyed by table type, shared by both generic table lookups and the Type overload,
        /// so whichever runs first decides the cached entry for that type.
        /// </summary>
        private Dictionary<Type, BaseTable> tableTypeMap = new Dictionary<Type, BaseTable>();

        public TableContainer() : base() { }

        /// <summary>
        /// Gathers change sources and callbacks, and raises Changed at most once per frame. Call
        /// Clear when done, or the finalizer will clear it and log a warning.
        /// </summary>
        public class EventSender
        {
            /// <summary>
            /// Holds the delegates built in SubscribeAction, each being the caller's action
            /// combined with OnChanged.
            /// </summary>
            private List<Action> actions = new List<Action>();
            private List<BaseTable> tables = new List<BaseTable>();
            private List<Action> callbacks = new List<Action>();
            private TableContainer tableContainer = null;
            /// <summary>
            /// Value of Time.realtimeSinceStartup at the last notification that fired, compared
            /// against table load times in Validate.
            /// </summary>
            private float lastChangedTime = 0;
            /// <summary>
            /// Frame of the last notification, used to drop repeats within one frame.
            /// </summary>
            private int eventFrame = 0;

            public EventSender(TableContainer tableContainer) : base()
            {
                this.tableContainer = tableContainer;
            }

            private event Action Changed;

            public EventSender SubscribeAction(Action action)
            {
                if (null != action &&
                    !this.actions.Contains(action))
                {
                    // Combining yields a new delegate, so this list entry is the action plus
                    // OnChanged; invoking the stored entry runs both.
                    action += this.OnChanged;
                    this.actions.Add(action);
                }
                return this;
            }

            /// <summary>
            /// Chainable: returns this, or null when there is no container, which breaks a call
            /// chain. Lookup goes through GetTable, so the cached by-type result is used.
            /// </summary>
            public EventSender SubscribeTableChanged<TTable>() where TTable : BaseTable
            {
                if (null == this.tableContainer)
                {
                    return null;
                }
                var table = this.tableContainer.GetTable<TTable>();
                if (null != table &&
                    !this.tables.Contains(table))
                {
                    table.Changed += this.OnChanged;
                    this.tables.Add(table);
                }
                return this;
            }

            /// <summary>
            /// Resolves by exact runtime type through GetBaseTableForTableType; returns null on a
            /// missing container or null type.
            /// </summary>
            public EventSender SubscribeTableChanged(Type tableType)
            {
                if (null == this.tableContainer ||
                    null == tableType)
                {
                    return null;
                }
                var table = this.tableContainer.GetBaseTableForTableType(tableType);
                if (null != table &&
                    !this.tables.Contains(table))
                {
                    table.Changed += this.OnChanged;
                    this.tables.Add(table);
                }
                return this;
            }

            /// <summary>
            /// Detaches OnChanged from every subscribed table, then empties all three lists and
            /// removes each callback from Changed, leaving the sender reusable.
            /// </summary>
            public void Clear()
            {
                foreach (var table in this.tables)
                {
                    if (null != table)
                    {
                        table.Changed -= this.OnChanged;
                    }
                }
                this.tables.Clear();
                for (int i = 0; i < this.actions.Count; ++i)
                {
                    if (null != this.actions[i])
                    {
                        this.actions[i] -= this.OnChanged;
                    }
                }
                this.actions.Clear();
                foreach (var callback in this.callbacks)
                {
                    if (null != callback)
                    {
                        this.Changed -= callback;
                    }
                }
                this.callbacks.Clear();
            }

            /// <summary>
            /// Lets callers write sender += callback; a null sender is passed through unchanged.
            /// </summary>
            public static EventSender operator +(EventSender sender, Action callback)
            {
                if (null != sender)
                {
                    sender.AddCollback(callback);
                }
                return sender;
            }

            public void AddCollback(Action callback)
            {
                if (null != callback)
                {
                    this.Changed += callback;
                    this.callbacks.Add(callback);
                }
            }

            /// <summary>
            /// Latest load time among subscribed tables, or 0 with none; for example tables loaded
            /// at 2.5 and 7.0 give 7.0.
            /// </summary>
            public float LastLoadTime
            {
                get
                {
                    float result = 0;
                    foreach (var table in this.tables)
                    {
                        if (null != table &&
                            table.LastLoadTime > result)
                        {
                            result = table.LastLoadTime;
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Returns false and fires OnChanged when some table loaded after the last
            /// notification, true otherwise or when nothing is subscribed. If OnChanged already ran
            /// this frame it does nothing, so lastChangedTime stays put and Validate keeps
            /// returning false until a later frame.
            /// </summary>
            public bool Validate()
            {
                if (this.tables.Any() ||
                    this.actions.Any() ||
                    this.callbacks.Any())
                {
                    if (this.lastChangedTime < this.LastLoadTime)
                    {
                        this.OnChanged();
                        return false;
                    }
                    
                }
                return true;
            }
            
            /// <summary>
            /// Runs only if the sender was never cleared with subscriptions still in place, and
            /// warns before undoing them.
            /// </summary>
            ~EventSender()
            {
                if (this.tables.Any() ||
                    this.actions.Any() ||
                    this.callbacks.Any())
                {
                    Debug.LogWarning("TableContainer.EventSender cleared in destructor");
                }
                this.Clear();
            }

            /// <summary>
            /// Public so tables and stored actions can invoke it. A second call in the same frame
            /// returns early, so two tables changing together yield one event.
            /// </summary>
            public void OnChanged()
            {
                if (this.eventFrame.Equals(Time.frameCount))
                {
                    return;
                }
                this.eventFrame = Time.frameCount;
                this.lastChangedTime = Time.realtimeSinceStartup;
                UnityLibrary.Additions.EventSender.SendEvent(this.Changed);
            }
        }

        public EventSender CreateEventSender()
        {
            return new EventSender(this);
        }

        /// <summary>
        /// Searches for a record whose InfoType equals TInfo. With two or more matches, result
        /// stays null, so both warnings are logged and null is cached.
        /// </summary>
        private BaseTable GetTableForRecordInfoType<TInfo>()
            where TInfo : class
        {
            BaseTable result = null;
            if (!this.recordInfoTypeMap.TryGetValue(typeof(TInfo), out result))
            {
                var type = typeof(TInfo);
                var tables = this.Records.Where(tr => null != tr && tr.InfoType == type);
                if (tables.Count() == 1)
                {
                    result = tables.First().GetInfo.Table;
                }
                else
                if (tables.Count() > 1)
                {
                    Debug.LogWarningFormat("TableContainer failed to get table for Record.Info of '{0}' type due to ambiguity in following tables: {1}",
                        typeof(TInfo),
                        string.Join(", ", tables.Select(r => r.GetInfo.Name).ToArray()));
                }
                if (null == result)
                {
                    Debug.LogWarningFormat("TableContainer failed to get table for Record.Info of '{0}' type due to this table is not added to TableContainer",
                        typeof(TInfo));
                }
                this.recordInfoTypeMap.Add(type, result);
            }
            return result;
        }

        /// <summary>
        /// OfType also matches subclasses of TTable. With no match or several matches, null is
        /// cached and returned; only several matches log a warning.
        /// </summary>
        private TTable GetTableForTableType<TTable>() where TTable : BaseTable
        {
            BaseTable result = null;
            if (!this.tableTypeMap.TryGetValue(typeof(TTable), out result))
            {
                var tables = this.Tables.OfType<TTable>();
                TTable castedResult = null;
               
                if (tables.Count() == 1)
                {
                    castedResult = tables.First();
                }
                else
                if (tables.Count() > 1)
                {
                    Debug.LogWarningFormat("TableContainer failed to get table of '{0}' type due to ambiguity in following tables: {1}",
                        typeof(TTable),
                        string.Join(", ", tables.Select(r => r.name).ToArray()));
                }
                this.tableTypeMap.Add(typeof(TTable), castedResult);
                return castedResult;
            }
            return result as TTable;
        }

        /// <summary>
        /// Same search as GetTableForTableType but returns the base type; it writes to the same
        /// cache, so both methods see one entry per type.
        /// </summary>
        private BaseTable GetBaseTableForTableType<TTable>() where TTable : BaseTable
        {
            BaseTable result = null;
            if (!this.tableTypeMap.TryGetValue(typeof(TTable), out result))
            {
                var tables = this.Tables.OfType<TTable>();
                if (tables.Count() == 1)
                {
                    result = tables.First();
                }
                else
                if (tables.Count() > 1)
                {
                    Debug.LogWarningFormat("TableContainer failed to get table of '{0}' type due to ambiguity in following tables: {1}",
                        typeof(TTable),
                        string.Join(", ", tables.Select(r => r.name).ToArray()));
                }
                this.tableTypeMap.Add(typeof(TTable), result);
            }
            return result;
        }
        /// <summary>
        /// Matches only tables whose runtime type equals tableType, unlike the generic lookups,
        /// which also accept subclasses.
        /// </summary>
        protected BaseTable GetBaseTableForTableType(Type tableType)
        {
            BaseTable result = null;
            if (!this.tableTypeMap.TryGetValue(tableType, out result))
            {
                var tables = this.Tables.Where(t => null != t && t.GetType() == tableType);
                if (tables.Count() == 1)
                {
                    result = tables.First();
                }
                else
                if (tables.Count() == 0)
                {
                    Debug.LogWarningFormat("TableContainer failed to get table of '{0}' type due to ambiguity in following tables: {1}",
                        tableType,
                        string.Join(", ", tables.Select(r => r.name).ToArray()));
                }
                this.tableTypeMap.Add(tableType, result);
            }
            return result;
        }

        /// <summary>
        /// Frees the container's own data first, then each registered table that is set.
        /// </summary>
        public override void Free()
        {
            base.Free();
            foreach (var record in this.Data)
            {
                if (null != record.Table)
                {
                    record.Table.Free();
                }
            }
        }

        /// <summary>
        /// OfType drops the null entries that Tables may yield.
        /// </summary>
        public IEnumerable<TTable> GetTables<TTable>()
        {
            return this.Tables.OfType<TTable>();
        }

        public TTable GetTable<TTable>() where TTable : BaseTable
        {
            return this.GetTableForTableType<TTable>();
        }

        /// <summary>
        /// Looks up the container record by id and returns its table, or null if the id is unknown.
        /// </summary>
        public BaseTable GetTable(long tableId)
        {
            var info = this.Get(tableId);
            if (null != info)
            {
                return info.Table;
            }
            return null;
        }

        /// <summary>
        /// An id of -1 means no record and returns null without a lookup. Null is also returned
        /// when the table is missing or does not implement ITable&lt;TInfo&gt;.
        /// </summary>
        public TInfo GetRecord<TTable, TInfo>(long recordId)
            where TTable : BaseTable
            where TInfo : class
        {
            if (recordId == -1)
            {
                return null;
            }
            var table = this.GetBaseTableForTableType<TTable>() as ITable<TInfo>;
            if (null != table)
            {
                return table.Get(recordId);
            }
            return null;
        }

        /// <summary>
        /// The string "-1" maps to null; other keys are converted by IdGenerator.ConvertKeyToId
        /// before the numeric overload runs.
        /// </summary>
        public TInfo GetRecord<TTable, TInfo>(string recordId)
            where TTable : BaseTable
            where TInfo : class
        {
            if (recordId == "-1")
            {
                return null;
            }
            return this.GetRecord<TTable, TInfo>(IdGenerator.ConvertKeyToId(recordId));
        }

        /// <summary>
        /// Finds the table by info type rather than table type, so it relies on exactly one
        /// registered table having TInfo as its InfoType.
        /// </summary>
        public override TInfo GetRecord<TInfo>(long recordId)
        {
            if (recordId == -1)
            {
                return null;
            }
            var table = this.GetTableForRecordInfoType<TInfo>() as ITable<TInfo>;
            if (null != table)
            {
                
                return table.Get(recordId);
            }
            return null;
        }

        public virtual TInfo GetRecord<TInfo>(string recordId)
            where TInfo : class
        {
            if (recordId == "-1")
            {
                return null;
            }
           
            return this.GetRecord<TInfo>(IdGenerator.ConvertKeyToId(recordId));
        }

        /// <summary>
        /// Returns null, not an empty sequence, when no single table holds TInfo records.
        /// </summary>
        public override IEnumerable<TInfo> GetRecords<TInfo>()
        {
            var table = this.GetTableForRecordInfoType<TInfo>() as ITable<TInfo>;
            if (null != table)
            {
                return table.Data;
            }
            return null;
        }

        /// <summary>
        /// Skips null records, but a record whose GetInfo is null still yields a null table entry,
        /// which is why callers filter or check for null.
        /// </summary>
        private IEnumerable<BaseTable> Tables
        {
            get
            {
                return this.Records
                    .Where(tr => null != tr)
                    .Select(tr => null != tr.GetInfo ? tr.GetInfo.Table : null);
            }
        }
    }
}
