// The racecourse scenes and the parade ring, as the Unity project would hold them: root objects, root components and
// the serialized data (track points, runner prefabs, speed curves) the race code cannot run without.
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.MVCS;
using BelnoRix.Gui;
using UnityEngine;
using UnityEngine.AI;

namespace BelnoRix.Host
{
	public static class RaceScenes
	{
		// The racecourse-context table's scenes; each holds the race context views of the four sports and one track.
		public static readonly string[] Racecourses = { "Kempton", "HallGreen", "Romford", "Solvalla", "Kempton_Jumping" };

		// Metres from the stalls to the finish line: a short race (the winner runs it in about 12 s of game time).
		public const float TrackLength = 200f;

		public static void Register()
		{
			foreach (var name in Racecourses)
			{
				EngineLoop.RegisterScene(name, () => BuildRacecourse(name == "Kempton_Jumping"));
			}
			EngineLoop.RegisterScene("ParadeRing", BuildParadeRing);
		}

		// The parade ring: its camera, the ring the runners walk (a closed curve), the audio stream listener of the live
		// commentary, the context view with the parade's controllers, the runner info panel and the scene loader that hands
		// on to the race.
		private static void BuildParadeRing()
		{
			var camera = new GameObject("ParadeCamera");
			camera.transform.position = new Vector3(0f, 2f, -12f);
			camera.AddComponent<Camera>();
			var cameraController = camera.AddComponent<ParadeCameraController>();
			var ring = new GameObject("Ring").AddComponent<BezierCurve>();
			ring.close = true;
			for (var i = 0; i < 4; i++)
			{
				var point = Scenes.Child(ring.gameObject, "Point").AddComponent<BezierPoint>();
				var angle = i * Mathf.PI / 2f;
				point.position = new Vector3(Mathf.Sin(angle), 0f, -Mathf.Cos(angle)) * 6f;
				var tangent = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 3.3f;
				point.handle1 = -tangent;
				point.handle2 = tangent;
			}

			new GameObject("AudioStreamListener").AddComponent<UnityLibrary.Audio.AudioStreamListener>();
			var root = new GameObject("ParadeRing");
			root.SetActive(false);
			root.AddComponent<ParadeContextView>();
			var info = Scenes.Child(root, "ParadeRunnerInfoController").AddComponent<ParadeRunnerInfoController>();
			var parade = Scenes.Child(root, "ParadeController");
			parade.AddComponent<ParadeMovementController>();
			var controller = parade.AddComponent<ParadeController>();
			Scenes.Set(controller, "paradeCamera", cameraController);
			Scenes.Set(controller, "cameraController", cameraController);
			Scenes.Set(controller, "paradeInfoController", info);
			Scenes.Set(controller, "naviSpline", ring);
			var runner = Resources.Load<ParadeRunner>("Prefabs/ParadeRunner");
			if (runner.GetComponent<HorseNavMeshMovingAgent>() == null)
			{
				runner.gameObject.AddComponent<HorseNavMeshMovingAgent>();
				runner.gameObject.AddComponent<HorseRunnerAnimatorController>();
			}
			Scenes.Set(controller, "paradeRannerPrefab", runner);
			// It hands on to the race through the loading scene, which fetches the race scene's bundles first.
			var sceneLoader = Scenes.Child(root, "SceneLoader").AddComponent<UnityLibrary.Debugging.SceneNGUILoader>();
			Scenes.Set(sceneLoader, "intermidiateSceneName", "Loading");
			Scenes.Set(controller, "sceneLoader", sceneLoader);
			root.SetActive(true);
		}

		// The track the race controllers find by type, then the context views under their selector.
		private static void BuildRacecourse(bool jumps)
		{
			var track = BuildTrack(jumps);
			var root = new GameObject("RaceContexts");
			root.SetActive(false);
			var selector = root.AddComponent<RaceContextViewSelector>();
			var mappings = (IList)Scenes.Get(selector, "raceContextMappings");
			mappings.Add(Mapping(selector, Sport<HorseRaceContextView, HorseRaceController, HorseRunnerController, HorseHerdNavigator, HorseNavMeshRunner, HorseRunnerAnimatorController>(root), SportEventType.HorseRacing));
			var greyhounds = Sport<GreyhoundRaceContextView, GreyhoundRaceController, GreyhoundRunnerController, HerdNavigator, GreyhoundNavMeshRunner, GreyhoundRunnerAnimatorController>(root);
			Scenes.Set(((GreyhoundRaceContextView)greyhounds).RunnerController, "rabbit", Lure(root));
			mappings.Add(Mapping(selector, greyhounds, SportEventType.Greyhounds));
			var trotting = Sport<TrottingRaceContextView, TrottingRaceController, TrottingRunnerController, HorseHerdNavigator, TrottingNavMeshRunner, TrottingRunnerAnimatorController>(root);
			var cameras = Scenes.Child(trotting.gameObject, "RaceCameras").AddComponent<CameraController>();
			Scenes.Set(trotting, "mainCameraController", cameras);
			StartingCar(((TrottingRaceContextView)trotting).RunnerController, root);
			Scenes.Child(trotting.gameObject, "FirstPersonCameras").AddComponent<FirstPersonCameraController>();
			mappings.Add(Mapping(selector, trotting, SportEventType.Trotting));
			mappings.Add(Mapping(selector, Sport<JumpsRaceContextView, JumpsRaceController, JumpsRunnerController, HorseHerdNavigator, JumpsNavMeshRunner, JumpsRunnerAnimatorController>(root), SportEventType.Jumping));
			// The race of each sport is filmed by these cameras.
			foreach (var race in root.GetComponentsInChildren<RaceController>(true))
			{
				Scenes.Set(race, "cameraController", cameras);
			}
			root.SetActive(true);
			track.SetActive(true);
			FillRace3DView();
			FillTutorialRace3DView();
		}

		// The tutorial race's 3D view prefab (the horse race's view while the tutorial runs): the race view's course view,
		// slot machine and overlays; the course's results window is the slip's results window (with the tutorial's end).
		private static void FillTutorialRace3DView()
		{
			var race = Resources.Load<Race3DView>("Prefabs/Race3DView");
			var prefab = Resources.Load<Race3DView>("Prefabs/TutorialRace3DView");
			var started = (List<GameObject>)Scenes.Get(prefab, "startedUiPrefabs");
			if (started.Count > 0)
			{
				return;
			}
			Scenes.Set(prefab, "inplayBettingControllerPath", Scenes.Get(race, "inplayBettingControllerPath"));
			Object.DestroyImmediate(((Component)Scenes.Get(prefab, "raceCourse3DView")).gameObject);
			var course = (RaceCourse3DView)Scenes.Get(race, "raceCourse3DView");
			Scenes.Set(prefab, "raceCourse3DView", course);
			started.AddRange((List<GameObject>)Scenes.Get(race, "startedUiPrefabs"));
		}

		// The race's 3D view prefab: the race course view prefab, the in-play slot machine's prefab and the started race's
		// overlays (front runners, progress).
		private static void FillRace3DView()
		{
			var prefab = Resources.Load<Race3DView>("Prefabs/Race3DView");
			var started = (List<GameObject>)Scenes.Get(prefab, "startedUiPrefabs");
			if (started.Count > 0)
			{
				return;
			}
			Scenes.Set(prefab, "inplayBettingControllerPath", "Prefabs/InplayBettingController");
			// The slot machine waits inactive in its prefab until the race has started; its reels show a runner with the
			// sport's in-play competitor view.
			var slots = (Component)Scenes.Get(Resources.Load<InplayBettingController>("Prefabs/InplayBettingController"), "rcbView");
			slots.gameObject.SetActive(false);
			var reel = Scenes.Get(slots, "randomCompetitorPrefab");
			SlotMachine((RandomCompetitorBetView)slots, (RandomCompetitorView)reel);
			var cells = (IList)Scenes.Get(reel, "inplayCompetorViewMap");
			foreach (var cell in new[] { (SportEventType.HorseRacing, typeof(InplayHorseCompetitorView)), (SportEventType.Greyhounds, typeof(InplayCompetitorViewBase)),
				(SportEventType.Trotting, typeof(InplayTrottingCompetitorView)), (SportEventType.Jumping, typeof(InplayJumpingCompetitorView)) })
			{
				var mapping = System.Activator.CreateInstance(cells.GetType().GetGenericArguments()[0], true);
				var view = Resources.Load("Prefabs/" + cell.Item2.Name, cell.Item2);
				((UITexture)Scenes.Get(view, "colorationTexture")).material = new Material((Shader)null);
				Scenes.Set(mapping, "key", cell.Item1);
				Scenes.Set(mapping, "value", view);
				cells.Add(mapping);
			}
			Object.DestroyImmediate(((Component)Scenes.Get(prefab, "raceCourse3DView")).gameObject);
			var course = Resources.Load<RaceCourse3DView>("Prefabs/RaceCourse3DView");
			// Its back button (NGUI's onClick calls Back).
			Scenes.Child(course.gameObject, "backButton").AddComponent<UIButton>().onClick.Add(new EventDelegate(course, "Back"));
			Results(course);
			Scenes.Set(prefab, "raceCourse3DView", course);
			started.Add(Resources.Load<GameObject>("Prefabs/FrontRunnersView"));
			started.Add(Resources.Load<GameObject>("Prefabs/CircleRaceProgressView"));
		}

		// A sport's context view with its race controller and its runner controller (navigator and runner prefab).
		private static RaceContextViewBase Sport<TView, TRace, TRunners, TNavigator, TRunner, TAnimator>(GameObject root)
			where TView : RaceContextViewBase where TRace : RaceController where TRunners : RunnerController where TNavigator : HerdNavigator
			where TRunner : Runner where TAnimator : RunnerAnimatorController
		{
			var view = Scenes.Child(root, typeof(TView).Name).AddComponent<TView>();
			var runners = Scenes.Child(view.gameObject, typeof(TRunners).Name);
			Scenes.Set(runners.AddComponent<TNavigator>(), "speedCurves", SpeedCurves());
			var runnerController = runners.AddComponent<TRunners>();
			Scenes.Set(runnerController, "runnerPrefab", RunnerPrefab<TRunner, TAnimator>());
			Scenes.Set(view, "raceController", Scenes.Child(view.gameObject, typeof(TRace).Name).AddComponent<TRace>());
			Scenes.Set(view, "runnerController", runnerController);
			return view;
		}

		// A runner prefab: the runner with its moving agent, its sport's animator controller, its first-person camera (off
		// until the runner is followed), and the collider and rigidbody that meet the track's triggers.
		private static TRunner RunnerPrefab<TRunner, TAnimator>() where TRunner : Runner where TAnimator : RunnerAnimatorController
		{
			var prefab = Resources.Load<TRunner>("Prefabs/" + typeof(TRunner).Name);
			if (prefab.GetComponent<Rigidbody>() == null)
			{
				if (prefab.GetComponent<TAnimator>() == null)
				{
					prefab.gameObject.AddComponent<TAnimator>();
				}
				((Component)Scenes.Get(prefab, "firstPersonCamera")).gameObject.SetActive(false);
				Recorder(prefab.gameObject, prefab.GetComponent<TAnimator>());
				prefab.gameObject.AddComponent<BoxCollider>();
				prefab.gameObject.AddComponent<Rigidbody>();
			}
			return prefab;
		}

		// The race course view's results window (the slip's results prefab) and the coins its collect sends flying.
		private static void Results(RaceCourse3DView course)
		{
			Scenes.Set(Scenes.Get(course, "raceResults"), "prefabPath", Scenes.ResultsWindow());
			Object.DestroyImmediate(((Component)Scenes.Get(course, "coinsFlyView")).gameObject);
			Scenes.Set(course, "coinsFlyView", Scenes.CoinsFly(course));
		}

		// The slot machine: its lever (the button's onClick calls OnButtonClicked), the position tween that slides it in when shown
		// and out when hidden; each reel plays one cycle's clip whose end event turns the reel on by a runner, and its spin effects.
		private static void SlotMachine(RandomCompetitorBetView slots, RandomCompetitorView reel)
		{
			((Component)Scenes.Get(slots, "button")).gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(slots, "OnButtonClicked"));
			var slide = slots.gameObject.AddComponent<TweenPosition>();
			slide.from = new Vector3(0f, -600f, 0f);
			slide.duration = 0.5f;
			Scenes.Set(slots, "slotMachineTweenPosition", slide);
			Object.DestroyImmediate(((Component)Scenes.Get(reel, "positionAnimation")).gameObject);
			var cycle = new AnimationClip { length = 0.1f };
			cycle.AddEvent(new AnimationEvent { functionName = "OnCycleFinished", time = cycle.length });
			var turn = reel.gameObject.AddComponent<Animation>();
			turn.clip = cycle;
			Scenes.Set(reel, "positionAnimation", turn);
			foreach (var sound in new[] { "spinEffect", "spinFinishedEffect" })
			{
				Scenes.Set(reel, sound, Scenes.Child(reel.gameObject, sound).AddComponent<UnityLibrary.Effects.CompositeEffect>());
			}
		}

		// The runner's recorder of its model's animator and root positions, replayed in slow motion after the finish.
		private static void Recorder(GameObject runner, RunnerAnimatorController animator)
		{
			var recorder = runner.AddComponent<UnityLibrary.Animations.AnimationRecorder>();
			Object.DestroyImmediate(((Component)Scenes.Get(recorder, "animator")).gameObject);
			Scenes.Set(recorder, "animator", Scenes.Get(animator, "animator"));
		}

		// One speed curve: an even pace from the stalls to the line.
		private static CurveContainer SpeedCurves()
		{
			var curves = ScriptableObject.CreateInstance<CurveContainer>();
			Scenes.Set(curves, "curves", new List<CurveContainer.Curve> { new CurveContainer.Curve(new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f))) });
			return curves;
		}

		// The trotters' starting car: its prefab (with the collider that meets the start point's trigger) and its track,
		// from well behind the start to past the finish; it leads the field from a short way behind the start.
		private static void StartingCar(TrottingRunnerController runners, GameObject root)
		{
			var car = Resources.Load<StartingGateVehicle>("Prefabs/StartingGateVehicle");
			if (car.GetComponent<Rigidbody>() == null)
			{
				car.gameObject.AddComponent<TrotCarFenceOpen>();
				car.gameObject.AddComponent<BoxCollider>();
				car.gameObject.AddComponent<Rigidbody>();
			}
			var track = Scenes.Child(root, "StartingCarTrack").AddComponent<BezierCurve>();
			foreach (var z in new[] { -100f, TrackLength * 3f })
			{
				var point = Scenes.Child(track.gameObject, "Point").AddComponent<BezierPoint>();
				point.position = new Vector3(0f, 0f, z);
				point.handle1 = Vector3.back;
				point.handle2 = Vector3.forward;
			}
			Scenes.Set(runners, "startingGateVehiclePrefab", car);
			Scenes.Set(runners, "startingGateVehicleTrajectory", track);
			Scenes.Set(runners, "startingGateSpawnShift", 20f);
		}

		// The greyhounds' lure on its rail: from behind the stalls to past the finish line, starting a little way along.
		private static Rabbit Lure(GameObject root)
		{
			var rail = Scenes.Child(root, "LureRail").AddComponent<BezierCurve>();
			foreach (var z in new[] { -10f, TrackLength + 60f })
			{
				var point = Scenes.Child(rail.gameObject, "Point").AddComponent<BezierPoint>();
				point.position = new Vector3(-2f, 0f, z);
				point.handle1 = Vector3.back;
				point.handle2 = Vector3.forward;
			}
			var rabbit = Scenes.Child(root, "Rabbit").AddComponent<Rabbit>();
			Scenes.Set(rabbit, "traectoryCurve", rail);
			Scenes.Set(rabbit, "startPos", 0.01f);
			return rabbit;
		}

		private static object Mapping(RaceContextViewSelector selector, RaceContextViewBase view, SportEventType sport)
		{
			var mapping = System.Activator.CreateInstance(selector.GetType().GetNestedType("RaceContextMapping", System.Reflection.BindingFlags.NonPublic), true);
			Scenes.Set(mapping, "RaceContextView", view);
			Scenes.Set(mapping, "SportEventType", sport);
			return mapping;
		}

		// A straight track along +z (left inactive: it starts after the context views): the start (its stall line along +x), a waypoint half way, the finish line; a jumps
		// track has its hurdle race's start point and two hurdles (trigger colliders tagged "Hurdle") on the way.
		private static GameObject BuildTrack(bool jumps)
		{
			var track = new GameObject("Track");
			track.SetActive(false);
			var start = Scenes.Child(track, "StartPoints");
			if (jumps)
			{
				var obstacles = Scenes.Child(track, "Obstacles");
				foreach (var z in new[] { TrackLength / 3f, TrackLength * 2f / 3f })
				{
					var hurdle = Scenes.Child(obstacles, "Hurdle");
					hurdle.transform.position = new Vector3(0f, 0f, z);
					hurdle.tag = "Hurdle";
					var collider = hurdle.AddComponent<BoxCollider>();
					collider.isTrigger = true;
					collider.size = new Vector3(40f, 4f, 2f);
					var obstacle = hurdle.AddComponent<JumpingObstacle>();
					Scenes.Set(obstacle, "prepareCollider", collider);
					Scenes.Set(obstacle, "jumpCollider", collider);
				}
				var hurdleRace = System.Activator.CreateInstance(typeof(JumpsTrackData).GetNestedType("RaceTypeData", System.Reflection.BindingFlags.NonPublic), true);
				Scenes.Set(hurdleRace, "RaceTypeId", 2);
				Scenes.Set(hurdleRace, "StartPoints", start);
				Scenes.Set(hurdleRace, "Obstacles", obstacles);
				Scenes.Set(hurdleRace, "Cameras", Scenes.Child(track, "Cameras"));
				var races = System.Array.CreateInstance(hurdleRace.GetType(), 1);
				races.SetValue(hurdleRace, 0);
				Scenes.Set(track.AddComponent<JumpsTrackData>(), "raceDataList", races);
			}
			start = Scenes.Child(start, "StartPoint");
			start.tag = "StartPoint";
			var gate = start.AddComponent<BoxCollider>();
			gate.isTrigger = true;
			gate.size = new Vector3(40f, 4f, 2f);
			var startPoint = start.AddComponent<StartPoint2>();
			Scenes.Set(startPoint, "distance", TrackLength);
			var waypoint = Scenes.Child(track, "Waypoint");
			waypoint.transform.position = new Vector3(5f, 0f, TrackLength / 2f);
			((List<GameObject>)Scenes.Get(startPoint, "wayPoints")).Add(waypoint);
			var finish = Scenes.Child(track, "Finish");
			finish.transform.position = new Vector3(0f, 0f, TrackLength);
			Scenes.Set(startPoint, "particularFinish", finish.AddComponent<Finish>());
			if (!jumps)
			{
				track.AddComponent<TrackData>();
			}
			return track;
		}
	}
}
