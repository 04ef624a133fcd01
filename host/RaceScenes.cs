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
		}

		// The context views under their selector, then the track the race controllers find by type.
		private static void BuildRacecourse(bool jumps)
		{
			var root = new GameObject("RaceContexts");
			root.SetActive(false);
			var selector = root.AddComponent<RaceContextViewSelector>();
			var mappings = (IList)Get(selector, "raceContextMappings");
			mappings.Add(Mapping(selector, Sport<HorseRaceContextView, HorseRaceController, HorseRunnerController, HorseHerdNavigator, HorseNavMeshRunner, HorseRunnerAnimatorController>(root), SportEventType.HorseRacing));
			var greyhounds = Sport<GreyhoundRaceContextView, GreyhoundRaceController, GreyhoundRunnerController, HerdNavigator, GreyhoundNavMeshRunner, GreyhoundRunnerAnimatorController>(root);
			Scenes.Set(((GreyhoundRaceContextView)greyhounds).RunnerController, "rabbit", Lure(root));
			mappings.Add(Mapping(selector, greyhounds, SportEventType.Greyhounds));
			mappings.Add(Mapping(selector, Sport<TrottingRaceContextView, TrottingRaceController, TrottingRunnerController, HorseHerdNavigator, TrottingNavMeshRunner, TrottingRunnerAnimatorController>(root), SportEventType.Trotting));
			mappings.Add(Mapping(selector, Sport<JumpsRaceContextView, JumpsRaceController, JumpsRunnerController, HorseHerdNavigator, JumpsNavMeshRunner, JumpsRunnerAnimatorController>(root), SportEventType.Jumping));
			root.SetActive(true);
			BuildTrack(jumps);
			FillRace3DView();
		}

		// The race's 3D view prefab: the race course view prefab and the started race's overlays (front runners, progress).
		private static void FillRace3DView()
		{
			var prefab = Resources.Load<Race3DView>("Prefabs/Race3DView");
			var started = (List<GameObject>)Get(prefab, "startedUiPrefabs");
			if (started.Count > 0)
			{
				return;
			}
			Object.DestroyImmediate(((Component)Get(prefab, "raceCourse3DView")).gameObject);
			Scenes.Set(prefab, "raceCourse3DView", Resources.Load<RaceCourse3DView>("Prefabs/RaceCourse3DView"));
			started.Add(Resources.Load<GameObject>("Prefabs/FrontRunnersView"));
			started.Add(Resources.Load<GameObject>("Prefabs/CircleRaceProgressView"));
		}

		// A sport's context view with its race controller and its runner controller (navigator and runner prefab).
		private static RaceContextViewBase Sport<TView, TRace, TRunners, TNavigator, TRunner, TAnimator>(GameObject root)
			where TView : RaceContextViewBase where TRace : RaceController where TRunners : RunnerController where TNavigator : HerdNavigator
			where TRunner : Runner where TAnimator : RunnerAnimatorController
		{
			var view = Child(root, typeof(TView).Name).AddComponent<TView>();
			var runners = Child(view.gameObject, typeof(TRunners).Name);
			Scenes.Set(runners.AddComponent<TNavigator>(), "speedCurves", SpeedCurves());
			var runnerController = runners.AddComponent<TRunners>();
			Scenes.Set(runnerController, "runnerPrefab", RunnerPrefab<TRunner, TAnimator>());
			Scenes.Set(view, "raceController", Child(view.gameObject, typeof(TRace).Name).AddComponent<TRace>());
			Scenes.Set(view, "runnerController", runnerController);
			return view;
		}

		// A runner prefab: the runner with its moving agent, its sport's animator controller, and the collider and rigidbody that meet the track's triggers.
		private static TRunner RunnerPrefab<TRunner, TAnimator>() where TRunner : Runner where TAnimator : RunnerAnimatorController
		{
			var prefab = Resources.Load<TRunner>("Prefabs/" + typeof(TRunner).Name);
			if (prefab.GetComponent<Rigidbody>() == null)
			{
				if (prefab.GetComponent<TAnimator>() == null)
				{
					prefab.gameObject.AddComponent<TAnimator>();
				}
				prefab.gameObject.AddComponent<BoxCollider>();
				prefab.gameObject.AddComponent<Rigidbody>();
			}
			return prefab;
		}

		// One speed curve: an even pace from the stalls to the line.
		private static CurveContainer SpeedCurves()
		{
			var curves = ScriptableObject.CreateInstance<CurveContainer>();
			Scenes.Set(curves, "curves", new List<CurveContainer.Curve> { new CurveContainer.Curve(new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f))) });
			return curves;
		}

		// The greyhounds' lure on its rail: from behind the stalls to past the finish line, starting a little way along.
		private static Rabbit Lure(GameObject root)
		{
			var rail = Child(root, "LureRail").AddComponent<BezierCurve>();
			foreach (var z in new[] { -10f, TrackLength + 60f })
			{
				var point = Child(rail.gameObject, "Point").AddComponent<BezierPoint>();
				point.position = new Vector3(-2f, 0f, z);
				point.handle1 = Vector3.back;
				point.handle2 = Vector3.forward;
			}
			var rabbit = Child(root, "Rabbit").AddComponent<Rabbit>();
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

		// A straight track along +z: the start (its stall line along +x), a waypoint half way, the finish line; a jumps
		// track has its hurdle race's start point and two hurdles (trigger colliders tagged "Hurdle") on the way.
		private static void BuildTrack(bool jumps)
		{
			var track = new GameObject("Track");
			track.SetActive(false);
			var start = Child(track, "StartPoints");
			if (jumps)
			{
				var obstacles = Child(track, "Obstacles");
				foreach (var z in new[] { TrackLength / 3f, TrackLength * 2f / 3f })
				{
					var hurdle = Child(obstacles, "Hurdle");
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
				Scenes.Set(hurdleRace, "Cameras", Child(track, "Cameras"));
				var races = System.Array.CreateInstance(hurdleRace.GetType(), 1);
				races.SetValue(hurdleRace, 0);
				Scenes.Set(track.AddComponent<JumpsTrackData>(), "raceDataList", races);
			}
			start = Child(start, "StartPoint");
			var startPoint = start.AddComponent<StartPoint2>();
			Scenes.Set(startPoint, "distance", TrackLength);
			var waypoint = Child(track, "Waypoint");
			waypoint.transform.position = new Vector3(5f, 0f, TrackLength / 2f);
			((List<GameObject>)Get(startPoint, "wayPoints")).Add(waypoint);
			var finish = Child(track, "Finish");
			finish.transform.position = new Vector3(0f, 0f, TrackLength);
			Scenes.Set(startPoint, "particularFinish", finish.AddComponent<Finish>());
			if (!jumps)
			{
				track.AddComponent<TrackData>();
			}
			track.SetActive(true);
		}

		private static GameObject Child(GameObject parent, string name)
		{
			var child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		private static object Get(object target, string field)
		{
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				var info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				if (info != null)
				{
					return info.GetValue(target);
				}
			}
			throw new System.MissingFieldException(target.GetType().Name, field);
		}
	}
}
