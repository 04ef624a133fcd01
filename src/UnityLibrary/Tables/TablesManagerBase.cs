/*
 * Provides a lazily loaded singleton manager that finds table records in two ways: by an info type
 * plus a mapping key that selects a concrete table type, or by the info type alone through
 * registered delegates that take precedence over the inherited container lookup. Subclasses fill
 * both maps in InitMap, which Init runs at most once because the maps and the flag are static for
 * each closed TTableManager type. Instance calls Init right after loading, so the maps are filled
 * before any lookup made through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Additions;

namespace UnityLibrary.Tables
{
	public abstract class TablesManagerBase<TTableManager> : TableContainer, ITablesManager where TTableManager : ScriptableObject, ITablesManager
	{
		public static TTableManager Instance
		{
			get
			{
				if(instance == null)
				{
					// Loads the asset named "TablesManager" from a Resources folder; the as-cast
					// gives null if that asset is another type. While instance stays null, each
					// access tries the load again, and outside play mode a missing asset logs
					// nothing.
					instance = Resources.Load("TablesManager") as TTableManager;
					if(instance == null && Application.isPlaying)
					{
						Debug.LogError("TablesManager doesn't exists! Create it first as 'Create/Tables Manager'!");
					}

					if(instance != null)
					{
						instance.Init();
					}
				}

				return instance;
			}
		}


		/// <summary>
		/// For each info type, maps every mapping key to the table type holding its records; keys
		/// are matched by the key object's own equality.
		/// </summary>
		static Dictionary<Type, Dictionary<object, Type>> tableMap = new Dictionary<Type, Dictionary<object, Type>>();
		/// <summary>
		/// For each info type, the delegates that GetRecord and GetRecords call instead of the
		/// inherited container lookup.
		/// </summary>
		static Dictionary<Type, GetDelegates> typesMap = new Dictionary<Type, GetDelegates>();
		static bool isInitialized = false;

		static TTableManager instance = null;

		protected TablesManagerBase()
		{ }

		protected abstract void InitMap();

		public void Init()
		{
			if(isInitialized)
			{
				return;
			}
			// The flag is set before InitMap runs, so if InitMap throws, the maps stay partly
			// filled and a later Init will not run it again.
			isInitialized = true;
			InitMap();
		}

		protected bool AddMapping<TInfo, TTable>(object mapping) where TInfo : class where TTable : BaseTable
		{
			Dictionary<object, Type> mappedTables;
			if(!tableMap.TryGetValue(typeof(TInfo), out mappedTables))
			{
				mappedTables = new Dictionary<object, Type>();
				tableMap.Add(typeof(TInfo), mappedTables);
			}

			// A duplicate key keeps the table type registered first and returns false.
			if(!mappedTables.ContainsKey(mapping))
			{
				mappedTables.Add(mapping, typeof(TTable));
				return true;
			}

			return false;
		}

		protected bool AddMapping<TInfo>(Func<long, object> singleFunc, Func<IEnumerable<object>> multiFunc) where TInfo : class
		{
			Type type = typeof(TInfo);
			if(singleFunc == null && multiFunc == null)
			{
				return false;
			}

			GetDelegates funcs;
			if(!typesMap.TryGetValue(type, out funcs))
			{
				funcs = new GetDelegates();
				typesMap.Add(type, funcs);
			}

			// A null argument leaves any earlier delegate in place, so one info type can get its
			// single and multi functions from separate calls.
			if(singleFunc != null)
			{
				funcs.singleFunc = singleFunc;
			}
			if(multiFunc != null)
			{
				funcs.multiFunc = multiFunc;
			}

			return true;
		}

		public EventSender CreateEventSender<TInfo>()
		{
			Dictionary<object, Type> mappedTables;
			if(!tableMap.TryGetValue(typeof(TInfo), out mappedTables))
			{
				Debug.LogWarningFormat("TablesManager cannot create EventSender for '{0}' type due to type is not mapped", typeof(TInfo).Name);
				return null;
			}

			// The sender is subscribed to change events of every table type mapped for TInfo,
			// whatever its mapping key.
			var eventSender = CreateEventSender();
			foreach(KeyValuePair<object, Type> table in mappedTables)
			{
				eventSender.SubscribeTableChanged(table.Value);
			}

			return eventSender;
		}

		Type GetTableType<TInfo>(object mapping) where TInfo : class
		{
			Dictionary<object, Type> mappedTables;
			if(!tableMap.TryGetValue(typeof(TInfo), out mappedTables))
			{
				return null;
			}

			Type baseType;
			mappedTables.TryGetValue(mapping, out baseType);

			return baseType;
		}

		public TInfo GetRecord<TInfo>(long id, object mapping) where TInfo : class
		{
			Type tableType = GetTableType<TInfo>(mapping);
			if(tableType == null)
			{
				Debug.LogWarningFormat("TablesManager cannot resolve table of '{0}' type for '{1}' {2}", typeof(TInfo).Name, mapping, mapping.GetType().Name);
				return null;
			}

			BaseTable table = GetBaseTableForTableType(tableType);
			if(table == null)
			{
				Debug.LogWarningFormat("TablesManager cannot get table of '{0}' type for '{1}' {2}", typeof(TInfo).Name, mapping, mapping.GetType().Name);
				return null;
			}

			return table.GetRecord<TInfo>(id);
		}

		public TInfo GetRecord<TInfo>(string id, object mapping) where TInfo : class
		{
			// The string key is turned into the numeric id, so both overloads reach the same
			// records.
			return GetRecord<TInfo>(IdGenerator.ConvertKeyToId(id), mapping);
		}

		public IEnumerable<TInfo> GetRecords<TInfo>(object mapping) where TInfo : class
		{
			Type tableType = GetTableType<TInfo>(mapping);
			if(tableType == null)
			{
				Debug.LogWarningFormat("TablesManager cannot resolve table for '{0}' {1}", mapping, mapping.GetType().Name);
				return Enumerable.Empty<TInfo>();
			}

			BaseTable table = GetBaseTableForTableType(tableType);
			if(table == null)
			{
				Debug.LogWarningFormat("TablesManager cannot get table of '{0}' type for '{1}' {2}", typeof(TInfo).Name, mapping, mapping.GetType().Name);
				return null;
			}

			var records = table.GetRecords<TInfo>();
			return records;
		}

		public override TInfo GetRecord<TInfo>(long id)
		{
			// With no delegates registered at all, the dictionary lookup is skipped and the
			// inherited lookup is used directly.
			if(typesMap.Count <= 0)
			{
				return base.GetRecord<TInfo>(id);
			}

			Type type = typeof(TInfo);
			GetDelegates funcs;
			if(typesMap.TryGetValue(type, out funcs))
			{
				if(funcs.singleFunc != null)
				{
					// The result is cast with as, so a record of another type yields null rather
					// than a fallback to the inherited lookup.
					return funcs.singleFunc(id) as TInfo;
				}
			}

			return base.GetRecord<TInfo>(id);
		}

		public override TInfo GetRecord<TInfo>(string id)
		{
			return GetRecord<TInfo>(IdGenerator.ConvertKeyToId(id));
		}

		public override IEnumerable<TInfo> GetRecords<TInfo>()
		{
			if(typesMap.Count <= 0)
			{
				return base.GetRecords<TInfo>();
			}

			Type type = typeof(TInfo);
			GetDelegates funcs;
			if(typesMap.TryGetValue(type, out funcs))
			{
				if(funcs.multiFunc != null)
				{
					var records = funcs.multiFunc();
					// Cast is lazy, so an element that is not a TInfo throws only when enumerated;
					// a null result is returned as null rather than falling back.
					return records != null ? records.Cast<TInfo>() : null;
				}
			}

			return base.GetRecords<TInfo>();
		}

		/// <summary>
		/// Holds the optional single-record and all-records delegates for one info type; either may
		/// be null.
		/// </summary>
		class GetDelegates
		{
			public Func<long, object> singleFunc;
			public Func<IEnumerable<object>> multiFunc;
		}
	}
}
