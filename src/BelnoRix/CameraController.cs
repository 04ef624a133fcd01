/*
 * Switches between the child WatchingCamera components as runners reach camera triggers during a
 * race. In Start it collects the cameras, subscribes to their Triggered events and to the
 * RunnerController race events, and switches on the single CameraSwitch whose start point matches
 * the race start point. Until runners are in the stalls, ActivateCamera only records the requested
 * camera as current, and OnRunnersAreInStalls later shows it. The first camera shown follows the
 * herd until it first goes from On to Standby. After the first runner finishes, triggers are
 * ignored until a replay resets the state.
 */
using System;
using System.Collections.Generic;
using HorseCompetitorRecord = BelnoRix.HorseCompetitorRecord;
using UnityEngine;
using System.Linq;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using strange.extensions.injector.api;
using strange.extensions.mediation.impl;
using UnityLibrary.Network;
using CameraPower = BelnoRix.WatchingCamera.PowerMode;
using strange.extensions.context.api;

namespace BelnoRix
{
	public class CameraController : View
	{
		/// <summary>
		/// Replaced in Start by the WatchingCamera components found among the children.
		/// </summary>
		private List<WatchingCamera> cameras = new List<WatchingCamera>(); // Камеры, отслеживающие забеги.
		
		/// <summary>
		/// Raised through EventSender with each camera that is actually shown, which only happens
		/// once runners are ready.
		/// </summary>
		public Action<WatchingCamera> CameraChanged;

		[Inject] public RunnerController RunnerController { get; set; } // Забег

		[Inject] public RaceController RaceController { get; set; } // UI забега
		
		private WatchingCamera firstCamera; // Первая включившаяся камера

		/// <summary>
		/// Keeps the first camera's own follow type while it is forced to Herd, so
		/// RestoreFirstCamera can put it back.
		/// </summary>
		private WatchingCamera.TargetToFollow firstCameraFollowType = WatchingCamera.TargetToFollow.Leaders;

		private WatchingCamera currentCamera; // Текущая активная камера

		/// <summary>
		/// Set to the camera that was current before the last activation; OnCameraTriggered refuses
		/// it, so that camera cannot come back until another camera has taken over.
		/// </summary>
		private WatchingCamera previousCamera; // Предыдушая камера

		private bool following = true; // Следят ли камеры за лошадьми?

		private bool runnersReady; // Заняли ли скакуны стартовые позиции?

		private bool isFirstRunnerFinished; // Закончился ли забег?

		public enum Mode
		{
			Normal,
			Background,
		} // Режимы работы камерконтроллера

		private Mode workingMode = Mode.Normal; // Режим работы камерконтроллера


		public Mode WorkingMode
		{
			get { return workingMode; }
			// Applies the mode to the current camera at once; cameras activated later get it
			// through ActivateCamera's choice of Show call.
			set
			{
				workingMode = value;
				if (currentCamera != null)
					currentCamera.ShowPicture = workingMode == Mode.Normal;
			}
		}

		public WatchingCamera CurrentCamera
		{
			get { return currentCamera; }
		}

		protected override void Awake()
		{
			base.Awake();
			
			CheckCameraSwitches();
		}
		
		protected override void Start()
		{
			base.Start();

			if (this.Check("RunnerController", RunnerController != null))
			{
				RunnerController.RunnersReady += OnRunnersAreInStalls; // Когда лошади заняли стартовые места, включается камера
				RunnerController.FirstRunnerFinished += OnFirstRunnerFinished;
				RunnerController.ReplayStarted += ResetCurrentCamera;
			}

			this.Check("RaceController", RaceController != null);
			
			cameras = GetComponentsInChildren<WatchingCamera>().ToList();

			this.Check("cameras", cameras.Count > 0 && cameras.All(c => c != null));

			foreach (var camera in cameras)
			{
				camera.Triggered += OnCameraTriggered; // При срабатывании камеры выполняется метод OnCameraTriggered(...)
				RunnerController.RaceStarted += camera.OnRaceStarted;
			}

			var cameraSwitches = GetComponentsInChildren<CameraSwitch>().ToList(); // Находим переключатели камер
			
			if (RaceController != null)
			{
				foreach (var cameraSwitch in cameraSwitches)
				{	
					// Only the first switch with a matching start point is turned on, because of
					// the break; CheckCameraSwitches warns when start points repeat.
					if (RaceController.StartPoint != null && RaceController.StartPoint == cameraSwitch.StartPoint)
					{
						cameraSwitch.SwitchOn();
						break;
					}
				} // Активируем тот из них, чья стартовая точка совпадает со стартовой точкой забега
			}

			// Covers runners that were already ready before the subscription above, so a camera
			// still comes on.
			if (RunnerController != null && RunnerController.AreRunnersReady)
			{
				OnRunnersAreInStalls();
			}
		}
		
		
		protected override void OnDestroy()
		{
			
			if (RunnerController != null)
			{
				RunnerController.RunnersReady -= OnRunnersAreInStalls;
				RunnerController.FirstRunnerFinished -= OnFirstRunnerFinished;
				RunnerController.ReplayStarted -= ResetCurrentCamera;
			}
			
			base.OnDestroy();
		}

		void OnRunnersAreInStalls()
		{
			runnersReady = true;
			// currentCamera is null if no trigger has fired yet; ActivateCamera then does nothing.
			ActivateCamera(currentCamera);
		}

		void OnFirstRunnerFinished()
		{
			if (currentCamera != null)
				currentCamera.StopFollowing();

			following = false;
			isFirstRunnerFinished = true;
		}

		/// <summary>
		/// Runs on replay. firstCamera is not cleared, so the herd override is not applied a second
		/// time.
		/// </summary>
		void ResetCurrentCamera()
		{
			if (currentCamera != null)
			{
				currentCamera.ResetLook();
				currentCamera.StartFollowing();
			}

			following = true;
			isFirstRunnerFinished = false;
		}

		void OnCameraTriggered(WatchingCamera triggeredCamera)
		{
			if (triggeredCamera != null && triggeredCamera != previousCamera && triggeredCamera != currentCamera && !isFirstRunnerFinished)
			{
				ActivateCamera(triggeredCamera); // Активируем триггернутую камеру, если она не является предыдущей или текущей
			}
		}

		/// <summary>
		/// Does nothing when following has stopped or the camera is null. Before runners are ready
		/// it only moves current to previous. After that it also puts the old camera on standby,
		/// shows the new one and raises CameraChanged.
		/// </summary>
		void ActivateCamera(WatchingCamera triggeredCamera)
		{
			if (following && triggeredCamera != null && RunnerController != null)
			{
				if (runnersReady)
				{
					// Happens once per controller, for whichever camera is activated first after
					// runners are ready.
					if (firstCamera == null)
					{
						firstCamera = triggeredCamera; // Назначаем первую включившуюся камеру
						
						firstCameraFollowType = firstCamera.FollowType;
						firstCamera.FollowType = WatchingCamera.TargetToFollow.Herd;

						// A camera that cannot move before the start is moved when RaceStarted
						// fires.
						if (!firstCamera.CanMoveBeforeStart)
						{
							RunnerController.RaceStarted += firstCamera.StartMoving;
						}
					
						firstCamera.PowerModeChanged += RestoreFirstCamera;
					}

					if (currentCamera != null) // Выключаем текущую камеру и активируем триггернутую
						currentCamera.Standby();

					// Background mode uses the Show overload with false as its second argument.
					if (WorkingMode == Mode.Normal)
						triggeredCamera.Show(RunnerController.Runners);
					else if (WorkingMode == Mode.Background)
						triggeredCamera.Show(RunnerController.Runners, false);

					EventSender.SendEvent(CameraChanged, triggeredCamera);
				}

				// This bookkeeping also runs before runners are ready, so OnRunnersAreInStalls can
				// show the last requested camera.
				previousCamera = currentCamera;
				currentCamera = triggeredCamera;
			}
		}

		/// <summary>
		/// Acts only on the first On to Standby change of firstCamera. It uses the field rather
		/// than the wcamera argument, and unsubscribes itself so it runs once.
		/// </summary>
		void RestoreFirstCamera(WatchingCamera wcamera, CameraPower prevMode, CameraPower newMode)
		{
			
			if (prevMode == WatchingCamera.PowerMode.On &&  newMode == WatchingCamera.PowerMode.Standby)
			{
				firstCamera.FollowType = firstCameraFollowType;
				RunnerController.RaceStarted -= firstCamera.StartMoving;

				firstCamera.PowerModeChanged -= RestoreFirstCamera;
			}
		}

		/// <summary>
		/// Compares each pair of switches by StartPoint and only logs a warning. For start points
		/// A, B, A, the check at i = 0 finds index 2, warns once and returns.
		/// </summary>
		void CheckCameraSwitches()
		{
			var cameraSwitches = GetComponentsInChildren<CameraSwitch>().ToArray();

			var count = cameraSwitches.Length;

			for (var i = 0; i < count; i++)
			{
				var camSwitch = cameraSwitches[i];
				var startPoint = camSwitch.StartPoint;

				for (var c = i + 1; c < count; c++)
				{
					if (cameraSwitches[c].StartPoint == startPoint)
					{
						Debug.LogWarning("cameraSwitches can not have same startPoint and each doesn't have same cameras", this);
						return;
					}
				}
			}
		}
	}
}
