// The game's own race navigator interface (missing from the sources); HerdNavigator implements it.
using System.Collections.Generic;
using UnityEngine;

namespace BelnoRix
{
	public interface INavigator
	{
		bool IsFinished { get; set; }
		bool UseSpeedCorrection { get; set; }
		bool Init(IList<RunnerController.RunnerDetails> runners, bool usingSpeedCorrection, Finish finish, float pathLenght, StartPointBase startPoint);
		void StartRace(StartPointBase startPoint);
		Vector3[] CalculatePath(Vector3 currentPosition, Vector3[] waypoints);
		IDictionary<Runner, float> GetRunnersDistances(out float absDist);
	}
}
