/*
 * When executed, this command switches the assigned FriendsLoader to a configured tab, and does
 * nothing if no loader is assigned.
 */
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
  public class SetFriendsTabActiveCommand : MonoCommand
  {
    public FriendsLoader FriendsLoader;

    [SerializeField]
    int tabIndex;

    void Start()
    {
      this.Check("friendsLoader", FriendsLoader != null, LogType.Warning);
      // This check only warns, so a tabIndex of zero or below is still passed to ShowTab.
      this.Check("tabIndex", tabIndex > 0, LogType.Warning);
    }

    #region MonoCommand Abstract Methods

    public override void Execute()
    {
      if (FriendsLoader != null)
      {
        FriendsLoader.ShowTab(tabIndex);
      }
    }

    #endregion MonoCommand Abstract Methods
  }
}
