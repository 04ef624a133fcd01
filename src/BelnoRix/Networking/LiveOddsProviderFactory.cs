/*
 * Singleton whose GetProvider builds a new socket-backed LiveOddsProvider on every call, passing
 * its arguments straight through.
 */
namespace BelnoRix.Networking
{
  using System;
  using UnityLibrary.Additions;

  public class LiveOddsProviderFactory : Singletone<LiveOddsProviderFactory>
  {
    [Inject]
    public IHPTablesManager Tables { get; set; }

    public IControlledLiveOddsProvider GetProvider(Uri uri, int requestTimeout, string token, Func<string, string> onValidate)
    {
      return new LiveOddsProvider(uri, requestTimeout, token, onValidate);
    }
  }
}
