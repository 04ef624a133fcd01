/*
 * Factory with a single method returning an IHPTablesManager.
 */
namespace BelnoRix
{
    public interface ITablesManagerFactory
    {
        IHPTablesManager GetTablesManager();
    }
}
