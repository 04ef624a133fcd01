// The game's own tables manager interface (missing from the sources): what callers reach through
// the injected Tables; TablesManager implements it.
using System.Collections.Generic;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public interface IHPTablesManager
	{
		TInfo GetRecord<TInfo>(long id) where TInfo : class;
		TInfo GetRecord<TInfo>(string id) where TInfo : class;
		TInfo GetRecord<TInfo>(ISportEventKey sportEventKey) where TInfo : class;
		TInfo GetRecord<TInfo>(ISportEventItemKey sportEventItemKey) where TInfo : class;
		/// <summary>
		/// Looks in the table mapped for TInfo under the mapping key, e.g. a SportEventType.
		/// </summary>
		TInfo GetRecord<TInfo>(long id, object mapping) where TInfo : class;
		TInfo GetRecord<TTable, TInfo>(long recordId) where TTable : BaseTable where TInfo : class;
		TInfo GetRecord<TTable, TInfo>(string recordId) where TTable : BaseTable where TInfo : class;
		TInfo GetRecord<TTable, TInfo>(ISportEventItemKey sportEventItemKey) where TTable : BaseTable where TInfo : class;
		IEnumerable<TInfo> GetRecords<TInfo>() where TInfo : class;
		IEnumerable<TInfo> GetRecords<TInfo>(object mapping) where TInfo : class;
		TTable GetTable<TTable>() where TTable : BaseTable;
		IEnumerable<TTable> GetTables<TTable>();
		TableContainer.EventSender CreateEventSender<TInfo>();
	}
}
