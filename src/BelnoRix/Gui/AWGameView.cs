// The game's own Around the World game view (missing from the sources): loads the player's AW data (UpdateAWDataSignal) and shows
// the stage on the globe and in the panels.
using System.Collections.Generic;
using System.Linq;
using BelnoRix.AroundTheWorld;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Network;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
	/// <summary>
	/// The globe's pins and the stage's race tiles open their races; a pin stands for the races at one place, and the one
	/// starting first opens.
	/// </summary>
	public class AWGameView : GameViewBase
	{
		[SerializeField]
		private AWStageView awStageView;

		[SerializeField]
		private AWProgressView awProgressView;

		private bool wasDataUpdated;

		[Inject]
		public UpdateAWDataSignal UpdateAWDataSignal { get; set; }

		[Inject]
		public AWRaceSelectedSignal AWRaceSelectedSignal { get; set; }

		[Inject]
		public IAWData AWData { get; set; }

		[Inject]
		public IAWEarthController EarthController { get; set; }

		protected override void Awake()
		{
			base.Awake();

			this.Check("awStageView", awStageView != null, LogType.Warning);
			this.Check("awProgressView", awProgressView != null, LogType.Warning);
		}

		protected override void Start()
		{
			base.Start();

			EarthController.PinClicked += OnPinClicked;
			EarthController.PinWithBetClicked += OnPinClicked;
			AWRaceSelectedSignal.AddListener(OnRaceSelected);
		}

		protected override void OnDestroy()
		{
			if (EarthController != null)
			{
				EarthController.PinClicked -= OnPinClicked;
				EarthController.PinWithBetClicked -= OnPinClicked;
			}

			if (AWRaceSelectedSignal != null)
			{
				AWRaceSelectedSignal.RemoveListener(OnRaceSelected);
			}

			base.OnDestroy();
		}

		public override void Free(bool otherGameActivated)
		{
			wasDataUpdated = false;

			base.Free(otherGameActivated);
		}

		private void OnPinClicked(IEnumerable<IRaceInfo> races)
		{
			OnRaceSelected(races.OrderBy(r => r.StartTime).FirstOrDefault());
		}

		/// <summary>
		/// Won races out of the settled ones of the stage.
		/// </summary>
		public override string GetWins(IPlayer player, IHPTablesManager tables)
		{
			if (player == null || player.PlayerStatus == PlayerStatus.NotLoggedIn)
			{
				return null;
			}

			return string.Format(winsTemplate, AWData.WinningRaceCount, AWData.WinningRaceCount + AWData.LostRaceCount + AWData.CancelledRaceCount);
		}

		protected override void UpdateView()
		{
			if (!IsInitialized)
			{
				return;
			}

			EarthController.Show();

			if (awProgressView != null)
			{
				awProgressView.Show();
			}

			if (awStageView != null)
			{
				awStageView.Show(AWData.StageRaces, false);
			}
		}

		protected override TableContainer.EventSender CreateEventSender()
		{
			return Tables.CreateEventSender<IRaceInfo>().SubscribeTableChanged<BetTable>();
		}

		protected override void DispatchUpdateDataSignal(System.Action onSuccess, System.Action<IHttpError> onError, bool abortable)
		{
			UpdateAWDataSignal.Dispatch(() =>
			{
				// As for Bingo: the first update while the view is active initializes it.
				if (!wasDataUpdated && isActive)
				{
					wasDataUpdated = true;

					if (!IsInitialized)
					{
						IsInitialized = true;
						if (gameObject.activeInHierarchy)
						{
							UpdateView();
						}
					}
				}

				EventSender.SendEvent(onSuccess);
			},
			e => EventSender.SendEvent(onError, e),
			abortable);
		}
	}
}
