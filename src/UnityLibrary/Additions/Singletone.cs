namespace UnityLibrary.Additions
{
	/// <summary>
	/// One lazily created instance of T, shared through Instance.
	/// </summary>
	public abstract class Singletone<T> where T : class, new()
	{
		private static T instance;

		public static T Instance
		{
			get { return instance ?? (instance = new T()); }
		}
	}
}
