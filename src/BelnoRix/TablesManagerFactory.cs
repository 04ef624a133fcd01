/*
 * Hands out the shared TablesManager singleton instead of creating a new manager.
 */
namespace BelnoRix
{
	public class TablesManagerFactory : ITablesManagerFactory
	{
		public IHPTablesManager GetTablesManager()
		{
			return TablesManager.Instance;
		}
	}
}
