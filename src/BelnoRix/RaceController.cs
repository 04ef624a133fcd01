// The game's own race controller base (missing from the sources), written from its subclasses and users.
using System.Collections.Generic;
using System.Linq;
using BelnoRix.Networking;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix
{
	/// <summary>
	/// Loads the race of RaceContextData's event key and its runners from the tables, picks the
	/// route on the track, gives each runner a finish time so they cross the line in the race's
	/// result order, and starts the runners.
	/// </summary>
	public abstract class RaceController : View
	{
		[SerializeField]
		protected TrackData trackData;

		[SerializeField]
		protected WeatherEffectManager weatherEffectManager;

		/// <summary>
		/// Average speed of the winner in metres per second; the winner's time is the route
		/// length divided by it.
		/// </summary>
		[SerializeField]
		protected float winnerSpeed = 16f;

		/// <summary>
		/// Seconds between two following places; runners sharing a place (dead heat) share a time.
		/// </summary>
		[SerializeField]
		protected float minPlaceGap = 0.1f;
		[SerializeField]
		protected float maxPlaceGap = 0.6f;

		private bool isLoaded;
		private IRaceInfo raceInfo;
		private BetType betType = BetType.Undefined;
		private bool isInplay;
		private StartPointBase startPoint;

		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public IRaceContextData RaceContextData { get; set; }

		[Inject]
		public FinishTutorialRaceSignal FinishTutorialRaceSignal { get; set; }

		public IRaceInfo RaceInfo
		{
			get { Load(); return raceInfo; }
		}

		public BetType BetType
		{
			get { Load(); return betType; }
		}

		/// <summary>
		/// A race watched with no bet on it while in-play random bets are allowed (the slot machine
		/// is offered instead of the started views).
		/// </summary>
		public bool IsInplay
		{
			get { Load(); return isInplay; }
		}

		public StartPointBase StartPoint
		{
			get { Load(); return startPoint; }
		}

		protected Finish Finish { get; private set; }

		/// <summary>
		/// Seconds from the start until the winner crosses the line.
		/// </summary>
		public float RaceDuration { get; private set; }

		public abstract CameraController CameraController { get; }

		public abstract RunnerController RunnerController { get; }

		protected override void Awake()
		{
			base.Awake();

			if (!this.Check("trackData", trackData != null, LogType.Warning))
			{
				trackData = FindObjectOfType<TrackData>();
			}
		}

		protected override void Start()
		{
			base.Start();

			Load();
			if (!this.Check("RunnerController", RunnerController != null)
				|| !this.Check("startPoint", startPoint != null && Finish != null))
			{
				return;
			}

			if (weatherEffectManager != null && raceInfo != null && Tables != null)
			{
				weatherEffectManager.SetWeather(Tables.GetRecord<WeatherRecord.Info>(raceInfo.WeatherId));
			}

			RunnerController.ReplayFinished += OnReplayFinished;
			Begin(GetCompetitorTimes());
		}

		protected override void OnDestroy()
		{
			if (RunnerController != null)
			{
				RunnerController.ReplayFinished -= OnReplayFinished;
			}
			base.OnDestroy();
		}

		/// <summary>
		/// The tutorial's race ends on the stub client once its replay has run.
		/// </summary>
		private void OnReplayFinished()
		{
			if (Tutorial.SimpleTutorialController.isStarted && FinishTutorialRaceSignal != null)
			{
				FinishTutorialRaceSignal.Dispatch();
			}
		}

		protected virtual void Begin(ICollection<RunnerController.CompetitorTime> competitorTimeList)
		{
			BeginRace(competitorTimeList, StartPoint, Finish);
		}

		protected virtual IRaceInfo GetCurrentRace()
		{
			return RaceContextData != null && RaceContextData.EventKey != null
				? Tables.GetRecord<IRaceInfo>(RaceContextData.EventKey)
				: null;
		}

		protected abstract ICollection<ICompetitorInfo> GetCompetitors(IRaceInfo raceInfo);

		/// <summary>
		/// The race's competitors of TTable with Runner status; keys with no record are skipped.
		/// </summary>
		protected ICollection<ICompetitorInfo> GetRunners<TTable>(IRaceInfo raceInfo) where TTable : UnityLibrary.Tables.BaseTable
		{
			if (raceInfo == null)
			{
				return null;
			}

			var competitors = new List<ICompetitorInfo>();
			foreach (var competitorKey in raceInfo.CompetitorKeys)
			{
				var competitor = Tables.GetRecord<TTable, HorseCompetitorRecord.Info>(competitorKey);
				if (competitor != null && competitor.Status == CompetitorStatus.Runner)
				{
					competitors.Add(competitor);
				}
			}

			return competitors;
		}

		/// <summary>
		/// The live odds provider the betting slip opened for a started race is activated for this race, so its odds
		/// reach the runners while they run.
		/// </summary>
		protected bool BeginRace(ICollection<RunnerController.CompetitorTime> competitorTimeList, StartPointBase startPoint, Finish finish)
		{
			var liveOddsProvider = RaceContextData != null ? RaceContextData.LiveOddsProvider : null;
			if (liveOddsProvider != null && raceInfo != null && liveOddsProvider.ActivationState == LiveOddsProviderActivationState.Inactive)
			{
				liveOddsProvider.Activate(raceInfo.EventKey, null, null);
			}
			var isInitialized = RunnerController.Initialize(competitorTimeList, startPoint, finish, IsInplay,
				liveOddsProvider != null ? liveOddsProvider.Data : null);
			if (!isInitialized)
			{
				Debug.LogWarningFormat(this, "{0} failed to initialize the runners", GetType().Name);
			}
			return isInitialized;
		}

		/// <summary>
		/// Runs once the injections are in; any reader may trigger it, so views starting before
		/// this controller still see the race and its route.
		/// </summary>
		private void Load()
		{
			if (isLoaded || Tables == null || RaceContextData == null)
			{
				return;
			}
			isLoaded = true;

			raceInfo = GetCurrentRace();
			betType = RaceContextData.BetType;
			isInplay = raceInfo != null && raceInfo.InPlayRndBetAllowed
				&& !Tables.GetRecords<BetRecord.Info>().Any(b => b.IsPlacedOnRace(raceInfo.EventKey, betType));

			if (trackData == null)
			{
				return;
			}

			Finish finish;
			if (raceInfo != null)
			{
				trackData.GetRoute(raceInfo.RaceTypeId, raceInfo.Distance, raceInfo.GroundTypeId, out startPoint, out finish);
			}
			else
			{
				// No race to show: the default route with anonymous runners.
				trackData.GetDefaultRoute(out startPoint, out finish);
			}
			Finish = finish;
		}

		/// <summary>
		/// Placed runners finish in place order; unplaced ones follow in the competitors' own order
		/// (runners first, then shortest odds). The list keeps GetCompetitors' order, as the stalls
		/// are drawn from it.
		/// </summary>
		private ICollection<RunnerController.CompetitorTime> GetCompetitorTimes()
		{
			var distance = startPoint.Distance > 0f ? startPoint.Distance : (raceInfo != null ? raceInfo.Distance : 0f);
			var winnerTime = distance / Mathf.Max(winnerSpeed, 0.1f);
			RaceDuration = winnerTime;

			if (raceInfo == null)
			{
				var anonymous = new List<RunnerController.CompetitorTime>();
				for (var i = 0; i < Mathf.Max(1, trackData.MaxRunnerCount); i++)
				{
					anonymous.Add(new RunnerController.CompetitorTime(null, winnerTime));
					winnerTime += Random.Range(minPlaceGap, maxPlaceGap);
				}
				return anonymous;
			}
			var competitors = GetCompetitors(raceInfo);
			if (competitors == null || competitors.Count == 0)
			{
				Debug.LogWarningFormat(this, "{0} found no runners for race '{1}'", GetType().Name, raceInfo.EventKey);
				return new List<RunnerController.CompetitorTime>();
			}

			var list = competitors.ToList();
			var finishOrder = Enumerable.Range(0, list.Count).Where(i => list[i].Place > 0).OrderBy(i => list[i].Place)
				.Concat(Enumerable.Range(0, list.Count).Where(i => list[i].Place <= 0).OrderBy(i => list[i])).ToList();
			var times = new float[list.Count];
			var time = winnerTime;
			for (var i = 0; i < finishOrder.Count; i++)
			{
				if (i > 0 && !(list[finishOrder[i]].Place > 0 && list[finishOrder[i]].Place == list[finishOrder[i - 1]].Place))
				{
					time += Random.Range(minPlaceGap, maxPlaceGap);
				}
				times[finishOrder[i]] = time;
			}

			return list.Select((c, i) => new RunnerController.CompetitorTime(c, times[i])).ToList();
		}
	}
}
