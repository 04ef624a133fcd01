// Stand-in for AppsFlyer's callback receiver (global AppsFlyerTrackerCallbacks): the SDK never calls back here.
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
}
