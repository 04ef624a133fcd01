/*
 * Loads the friends tab prefab on demand, shows a requested tab in it, and destroys it when it
 * reports Hidden. tabIndex holds the tab still waiting to be shown, with -1 meaning none. ShowTab
 * and SetTabSelected write it, and the load coroutine reads it after one frame.
 */
using System.Collections;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;

namespace BelnoRix.Gui
{
	public class FriendsLoader : MonoBehaviour
	{
		private TabView friendsTabView;

		[SerializeField]
		private string friendsPrefabPath = string.Empty;

		/// <summary>
		/// -1 means no tab is pending.
		/// </summary>
		private int tabIndex = -1;

		private void Awake()
		{
			this.Check("prefabPath", !string.IsNullOrEmpty(this.friendsPrefabPath), LogType.Warning);
		}

		public void Show()
		{
			this.ShowTab(0);
		}

		public void ShowTab(int tabIndex)
		{
			this.tabIndex = tabIndex;
			// A new instance is loaded only when none is loaded yet.
			if (this.friendsTabView != null)
			{
				this.friendsTabView.ShowTab(tabIndex);
				return;
			}
			this.StartCoroutine(this.ShowCoroutine());
		}

		public void Hide()
		{
			if (this.friendsTabView != null)
			{
				this.friendsTabView.Hide();
			}
			// This clears any pending tab. The loaded view is destroyed only when it raises
			// Hidden.
			this.tabIndex = -1;
		}

		/// <summary>
		/// If the view is not loaded yet, or the index is negative, the index is only stored. The
		/// loading coroutine then shows that tab. Once applied, the pending index is cleared to -1.
		/// </summary>
		public void SetTabSelected(int tabIndex)
		{
			this.tabIndex = tabIndex;
			if (this.friendsTabView != null && tabIndex >= 0)
			{
				this.friendsTabView.SetTabSelected(tabIndex);
				this.tabIndex = -1;
			}
		}

		private IEnumerator ShowCoroutine()
		{
			TabView friendsTabViewOrig;
			// The loaded instance is parented here and reset, and its Hidden event unloads it.
			this.friendsTabView = ResourceLoader<TabView>.LoadResource(this.friendsPrefabPath, out friendsTabViewOrig);
			if (this.friendsTabView != null)
			{
				this.friendsTabView.transform.SetParent(this.transform);
				this.friendsTabView.transform.ResetLocal();
				this.friendsTabView.Hidden += this.UnloadFriends;
				// The tab is shown at the end of the frame. The index read then is whatever
				// ShowTab or SetTabSelected last set during that frame.
				yield return new WaitForEndOfFrame();
				this.friendsTabView.ShowTab(this.tabIndex);
			}
		}

		/// <summary>
		/// Destroys the instance and clears the reference, so the next ShowTab loads a fresh copy,
		/// then unloads unused assets.
		/// </summary>
		private void UnloadFriends()
		{
			Object.Destroy(this.friendsTabView.gameObject);
			this.friendsTabView = null;
			ResourcesHelper.UnloadUnusedAssets();
		}
	}
}
