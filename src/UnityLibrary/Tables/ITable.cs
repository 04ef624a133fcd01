using System.Collections.Generic;

namespace UnityLibrary.Tables
{
	/// <summary>
	/// Read access to a table's infos by record id.
	/// </summary>
	public interface ITable<TInfo>
	{
		TInfo Get(long id);
		IEnumerable<TInfo> Data { get; }
	}

	/// <summary>
	/// A table of TRecord rows exposing TInfo.
	/// </summary>
	public interface ITable<TRecord, TInfo> : ITable<TInfo>
	{
	}

	public interface ITablesManager
	{
		void Init();
	}

	/// <summary>
	/// Marks a table whose records are tables.
	/// </summary>
	public interface ITableContainer
	{
	}
}
