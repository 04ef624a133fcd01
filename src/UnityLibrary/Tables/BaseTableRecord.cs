/*
 * A serializable record that references a BaseTable and stores an id and a name through Unity
 * serialization; the id defaults to -1 and the name to an empty string. Both constructors create
 * an Info object that reads these fields live from its record, so it reflects later Id changes.
 * The constructor that takes a table copies the table asset's name, while passing null leaves the
 * defaults and no table.
 */
using System;

namespace UnityLibrary.Tables {

    [Serializable]
    public sealed class BaseTableRecord : IRecord<BaseTableRecord.Info> {
        public BaseTableRecord(BaseTable table) : this() {
            if (table == null) {
                return;
            }
            name = table.name;
            this.table = table;
        }

        public BaseTableRecord() {
            info = new Info(this);
        }

        #region IRecord impelementation
        [UnityEngine.SerializeField]
        private BaseTable table;
        public long Id {
            get { return id; }
            set { id = value; }
        }

        Info IRecord<Info>.Info {
            get { return info; }
        }
        #endregion

        public Info GetInfo {
            get { return info; }
        }

        /// <summary>
        /// Null when no table is set.
        /// </summary>
        public Type InfoType {
            get { return table != null ? table.InfoType : null; }
        }

        public class Info {
            public Info(BaseTableRecord record) {
                this.record = record;
            }

            public long Id {
                get { return record.id; }
            }

            public string Name {
                get { return record.name; }
            }

            public BaseTable Table {
                get { return record.table; }
            }

            private BaseTableRecord record;
        }

        private Info info;

        #region Serializing Fields
        [UnityEngine.SerializeField]
        private long id = -1;

        [UnityEngine.SerializeField]
        private string name = string.Empty;
        #endregion

    }
}
