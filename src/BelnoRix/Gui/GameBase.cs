/*
 * The shared base for games that wrap a TGameView. The view can be set in the inspector, or loaded
 * lazily from gameViewPrefabPath on the first Show. Either way it is registered so that its race
 * selection and initialization events are forwarded through Game. Free releases the view, and
 * destroys it only if it was loaded from the prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Network;

namespace BelnoRix.Gui
{
	public abstract class GameBase<TGameView> : Game where TGameView : GameViewBase
	{
		[SerializeField]
		protected TGameView gameView;

		[SerializeField]
		protected string gameViewPrefabPath;

		[SerializeField]
		private List<GameObject> showObjects = new List<GameObject>();

		/// <summary>
		/// True only for a view loaded from the prefab. Only such a view is unregistered and
		/// destroyed by Free.
		/// </summary>
		private bool wasViewInstantiated;

		[Inject]
		public Constants Constants { get; set; }

		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public IDateTimeProvider DateTimeProvider { get; set; }

		[Inject]
		public RacecourseContextsManager RacecourseContextsManager { get; set; }

		public override bool IsInitialized
		{
			get
			{
				return this.gameView != null && this.gameView.IsInitialized;
			}
		}

		public override string WinsDescription
		{
			get
			{
				return (this.gameView != null) ? this.gameView.WinsDescription : null;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			this.Check(typeof(TGameView).Name, !string.IsNullOrEmpty(this.gameViewPrefabPath), LogType.Warning);
			// An inspector-assigned view is registered at once. A prefab view is registered when
			// it is loaded in Show.
			if (this.gameView != null)
			{
				this.OnGameViewRegistered();
			}
		}

		protected override void OnDestroy()
		{
			// Destroying the game frees its view, passing false because no other game is being
			// activated.
			this.Free(false);
			base.OnDestroy();
		}

		public override string GetWins(IPlayer player, IHPTablesManager tables)
		{
			if (!(this.gameView != null))
			{
				return null;
			}
			return this.gameView.GetWins(player, tables);
		}

		private void OnRaceSelected(IRaceInfo raceInfo)
		{
			// A selection is forwarded only while the game object is active and the race is
			// enabled for this game.
			if (this.gameObject != null && this.gameObject.activeSelf && raceInfo != null && this.IsRaceEnabled(raceInfo.EventKey))
			{
				base.EmitRaceSelected(raceInfo);
			}
		}

		private void OnGameInitialized()
		{
			if (this.gameObject != null && this.gameObject.activeSelf)
			{
				base.EmitInitialized();
			}
		}

		public override void Show(float updateDelay)
		{
			this.gameObject.SetActive(true);
			foreach (GameObject game in this.showObjects)
			{
				if (game != null)
				{
					game.SetActive(true);
				}
			}
			// The prefab is loaded only if there is no view and a path is set. With an empty path
			// and no view, ShowGame does nothing.
			if (this.gameView == null && !string.IsNullOrEmpty(this.gameViewPrefabPath))
			{
				TGameView tGameView;
				this.gameView = ResourceLoader<TGameView>.LoadResource(this.gameViewPrefabPath, out tGameView);
				if (this.gameView != null)
				{
					this.gameView.transform.parent = base.transform;
					this.gameView.transform.ResetLocal();
					// The new view is hidden right after loading. ShowGame then shows it with the
					// requested delay.
					this.gameView.Hide();
					this.wasViewInstantiated = true;
					this.OnGameViewRegistered();
				}
			}
			this.ShowGame(updateDelay);
		}

		protected virtual void OnGameViewRegistered()
		{
			this.gameView.RaceSelected += this.OnRaceSelected;
			this.gameView.Initialized += this.OnGameInitialized;
		}

		protected virtual void OnGameViewUnregistered()
		{
			this.gameView.RaceSelected -= this.OnRaceSelected;
			this.gameView.Initialized -= this.OnGameInitialized;
		}

		protected virtual void ShowGame(float updateDelay)
		{
			if (this.gameView != null)
			{
				this.gameView.Show(updateDelay);
			}
		}

		public override void Hide()
		{
			this.gameObject.SetActive(false);
			foreach (GameObject game in this.showObjects)
			{
				if (game != null)
				{
					game.SetActive(false);
				}
			}
			if (this.gameView != null)
			{
				this.gameView.Hide();
			}
		}

		/// <summary>
		/// Always hides first. The view is then freed, and a view loaded from the prefab is also
		/// unsubscribed, destroyed and cleared, so the next Show loads it again.
		/// </summary>
		public override void Free(bool otherGameActivated)
		{
			this.Hide();
			if (this.gameView != null)
			{
				this.gameView.Free(otherGameActivated);
				if (this.wasViewInstantiated)
				{
					this.OnGameViewUnregistered();
					Object.Destroy(this.gameView.gameObject);
					this.gameView = default(TGameView);
					this.wasViewInstantiated = false;
					ResourcesHelper.UnloadUnusedAssets();
				}
			}
		}
	}
}
