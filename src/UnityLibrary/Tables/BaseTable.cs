/*
 * Declares the abstract ScriptableObject base for data tables: a change event, load timing, record
 * lookup by id or as a whole, and a Free call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityLibrary.Tables {

    public abstract class BaseTable : ScriptableObject {
		public abstract event Action Changed;

		public abstract float LastLoadTime { get; }
		public abstract float LastLoadFrameCount { get; }
        public abstract Type InfoType { get; }

		public abstract T GetRecord<T>(long id) where T : class;
        public abstract IEnumerable<T> GetRecords<T>() where T : class;

		public abstract void Free();
	}

}
