/*
 * Tracks turns along a horse's waypoint path. CalculateTurns must run first: it marks each
 * waypoint lying close to its successor as a turn point and measures the home straight after the
 * last one. TurnDetection, called repeatedly, then reports the turn side and whether a turn is
 * near, and sets InTurn. A side that reverses the previous one is refused, and side changes stay
 * blocked for AmountToSkipIfFail calls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BelnoRix
{
public class HorsePathOptimizer : PathOptimizer, IPathOptimizer
{	
    int prevoiusTurnSide;
    int countForSkips;
    bool inTurn;

    const int NextWaypointIndex = 2;

    const int NextPointMaxDistanceSqr = 1500000;
    const int StraitWaypoints = 3;
    const int MaxDistanceFromFenceToDisableFence = 4;
    const int DistanceToPrepareToTurn = 8000;
    const float FinishRandomizer = 2.5f;
    const float TimeToDisableTurn = 5.5f;
    const int DistanceToApplyTurnSqr = 1000;
    const int AmountToSkipIfFail = 45;
    const int AngleToConfirmTurn = 5;
    const int RaceDistanceToDisableTurningSpeedCorrection = 1300;

    List<Vector3> turnWaypoints = new List<Vector3>();
    bool alowedToChangeDirection = true;


    public override bool InTurn
    {
        get { return inTurn; }
    }

    Vector3? NextWaypoint()
    {
        if (waypoints == null)
        {
            return null;
        }

        int index = CurrentWaypointIndex;
        if (CurrentWaypointIndex < waypoints.Length - 1)
        {
            index++;
        }

        return waypoints[index];
    }

    public Vector3? CurrentWaypoint()
    {
        if (waypoints != null && CurrentWaypointIndex < waypoints.Length && CurrentWaypointIndex >= 0)
        {
            return waypoints[CurrentWaypointIndex];
        }
        return null;
    }

    float DistanceToNextWaypoint(Vector3 curPosition)
    {
        return Vector3.SqrMagnitude(waypoints[CurrentWaypointIndex] - curPosition);
    }

    public bool CalculateTurns(out float distanceOfHomeStrech)
    {
        for (int i = 0; i <= waypoints.Length - 2; i++)
        {
            // A squared spacing under 1000, about 31.6 units, marks waypoint i as a turn point.
            if ((waypoints[i] - waypoints[i + 1]).sqrMagnitude < DistanceToApplyTurnSqr)
            {
                turnWaypoints.Add(waypoints[i]);
            }
        }

        // No turn points, or a first remaining distance under 1300, disables turning correction
        // and reports a zero home straight.
        if (turnWaypoints.Count == 0 || remainingDistances[0] < RaceDistanceToDisableTurningSpeedCorrection)
        {
            distanceOfHomeStrech = 0;
            return false;
        }
		
		// Straight-line length from the last turn point to the final waypoint: a last turn at
		// (0,0,0) and a final waypoint at (0,0,400) give 400.
		distanceOfHomeStrech = (waypoints[waypoints.Length-1] - turnWaypoints[turnWaypoints.Count-1]).magnitude;
        return true;
    }

    /// <summary>
    /// Returns 0 when the angle is under MaxAngleToConfirm. Otherwise it returns the sign of the
    /// cross product's up component, with 0 again inside ±0.3. The cross product is not normalized,
    /// so that band depends on both vector lengths. Facing (0,0,1) with a target of (1,0,0) gives a
    /// cross of (0,1,0) and returns 1.
    /// </summary>
    public static int AngleDir(Vector3 fwd, Vector3 targetDir, float MaxAngleToConfirm)
    {
        Vector3 cross = Vector3.Cross(fwd, targetDir);
        float dot = Vector3.Dot(cross, Vector3.up);
        if (Vector3.Angle(fwd, targetDir) < MaxAngleToConfirm)
        {
            return 0;
        }

        if (dot > 0.3f)
        {
            return 1;
        }
        else if (dot < -0.3f)
        {
            return -1;
        }

        return 0;
    }

    public void TurnDetection(out int turnSide, out bool turnAhead, out bool ChangeDirection, Vector3 position, Vector3 forward)
    {
        // While blocked, each call counts up; on the 45th call the counter resets and side changes
        // are allowed again.
        if (!alowedToChangeDirection)
        {
            countForSkips++;
            if (countForSkips >= AmountToSkipIfFail)
            {
                countForSkips = 0;
                alowedToChangeDirection = true;
            }
        }
        ChangeDirection = alowedToChangeDirection;

        turnSide = prevoiusTurnSide;
        // The last few waypoints are treated as straight: no turn is reported and nothing counts
        // as ahead.
        if (CurrentWaypointIndex + NextWaypointIndex < waypoints.Length - StraitWaypoints)
        {
            // A turn is near if the current waypoint or any of the three after it is a turn point.
            if (turnWaypoints.Contains(waypoints[CurrentWaypointIndex + NextWaypointIndex]) || turnWaypoints.Contains(waypoints[CurrentWaypointIndex + NextWaypointIndex - 1]) || turnWaypoints.Contains(waypoints[CurrentWaypointIndex + NextWaypointIndex + 1]) || turnWaypoints.Contains(waypoints[CurrentWaypointIndex]))
            {
                // DistanceToNextWaypoint measures the squared distance to the current waypoint;
                // under 8000, about 89 units, the turn counts as ahead.
                if (DistanceToNextWaypoint(position) < DistanceToPrepareToTurn)
                {
                    turnAhead = true;
                }
                else
                {
                    turnAhead = false;
                }

                if (waypoints.Length > CurrentWaypointIndex + NextWaypointIndex + 1)
                {
                    var RdirectionSign = waypoints[CurrentWaypointIndex + NextWaypointIndex + 1] - position;
                    int angleSign = AngleDir(forward, RdirectionSign, AngleToConfirmTurn);

                    // A side opposite to the previous one blocks changes. While prevoiusTurnSide
                    // is 0, no side counts as opposite.
                    if (angleSign != 0 && angleSign == prevoiusTurnSide * -1)
                    {
                        alowedToChangeDirection = false;
                    }

                    if (alowedToChangeDirection)
                    {
                        turnSide = angleSign;
                        prevoiusTurnSide = turnSide;

                    }
                }
                else
                {
                    turnSide = prevoiusTurnSide;
                }
                    
            }
            else
            {
                turnAhead = false;
            }
            
            // This later check aims at the waypoint two ahead, overrides any side chosen above and
            // decides InTurn. The squared limit of 1,500,000 is about 1225 units.
            if (DistanceToNextWaypoint(position) < NextPointMaxDistanceSqr)
            {
                var directionSign =  waypoints[CurrentWaypointIndex + NextWaypointIndex] - position;
                int angleSign = AngleDir(forward, directionSign, AngleToConfirmTurn);

                if (angleSign != 0 && angleSign == prevoiusTurnSide * -1)
                {
                    alowedToChangeDirection = false;
                }

                if (alowedToChangeDirection)
                {
                    turnSide = angleSign;
                    prevoiusTurnSide = turnSide;
                }
                inTurn = true;
            }
            else
            {
                turnSide = prevoiusTurnSide;
                inTurn = false;
            }
        }
        else
        {
            turnSide = prevoiusTurnSide;
            turnAhead = false;
            inTurn = false;
        }

    }
}
}
