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
				EngineLoop.RegisterScene(name, BuildRacecourse);
			}
		}

		// The context views under their selector, then the track the race controllers find by type.
		private static void BuildRacecourse()
		{
			var root = new GameObject("RaceContexts");
			root.SetActive(false);
			var selector = root.AddComponent<RaceContextViewSelector>();
			var mappings = (IList)Get(selector, "raceContextMappings");
			mappings.Add(Mapping(selector, Sport<HorseRaceContextView, HorseRaceController, HorseRunnerController, HorseHerdNavigator, HorseNavMeshRunner>(root), SportEventType.HorseRacing));
			var greyhounds = Sport<GreyhoundRaceContextView, GreyhoundRaceController, GreyhoundRunnerController, HerdNavigator, GreyhoundNavMeshRunner>(root);
			Scenes.Set(((GreyhoundRaceContextView)greyhounds).RunnerController, "rabbit", Lure(root));
			mappings.Add(Mapping(selector, greyhounds, SportEventType.Greyhounds));
			mappings.Add(Mapping(selector, Sport<TrottingRaceContextView, TrottingRaceController, TrottingRunnerController, HorseHerdNavigator, TrottingNavMeshRunner>(root), SportEventType.Trotting));
			mappings.Add(Mapping(selector, Sport<JumpsRaceContextView, JumpsRaceController, JumpsRunnerController, HorseHerdNavigator, JumpsNavMeshRunner>(root), SportEventType.Jumping));
			root.SetActive(true);
			BuildTrack();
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
		private static RaceContextViewBase Sport<TView, TRace, TRunners, TNavigator, TRunner>(GameObject root)
			where TView : RaceContextViewBase where TRace : RaceController where TRunners : RunnerController where TNavigator : HerdNavigator where TRunner : Runner
		{
			var view = Child(root, typeof(TView).Name).AddComponent<TView>();
			var runners = Child(view.gameObject, typeof(TRunners).Name);
			Scenes.Set(runners.AddComponent<TNavigator>(), "speedCurves", SpeedCurves());
			var runnerController = runners.AddComponent<TRunners>();
			Scenes.Set(runnerController, "runnerPrefab", RunnerPrefab<TRunner>());
			Scenes.Set(view, "raceController", Child(view.gameObject, typeof(TRace).Name).AddComponent<TRace>());
			Scenes.Set(view, "runnerController", runnerController);
			return view;
		}

		// A runner prefab: the runner with its moving agent, animator controller, and the collider and rigidbody that meet the track's triggers.
		private static TRunner RunnerPrefab<TRunner>() where TRunner : Runner
		{
			var prefab = Resources.Load<TRunner>("Prefabs/" + typeof(TRunner).Name);
			if (prefab.GetComponent<Rigidbody>() == null)
			{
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

		// A straight track along +z: the start (its stall line along +x), a waypoint half way, the finish line.
		private static void BuildTrack()
		{
			var track = new GameObject("Track");
			track.SetActive(false);
			var start = Child(track, "StartPoint");
			var startPoint = start.AddComponent<StartPoint2>();
			Scenes.Set(startPoint, "distance", TrackLength);
			var waypoint = Child(track, "Waypoint");
			waypoint.transform.position = new Vector3(5f, 0f, TrackLength / 2f);
			((List<GameObject>)Get(startPoint, "wayPoints")).Add(waypoint);
			var finish = Child(track, "Finish");
			finish.transform.position = new Vector3(0f, 0f, TrackLength);
			Scenes.Set(startPoint, "particularFinish", finish.AddComponent<Finish>());
			track.AddComponent<TrackData>();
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
