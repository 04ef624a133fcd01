namespace UnityLibrary.Tables
{
	/// <summary>
	/// A table row: its id and the info object callers read.
	/// </summary>
	public interface IRecord<T>
	{
		long Id { get; set; }
		T Info { get; }
	}
}
