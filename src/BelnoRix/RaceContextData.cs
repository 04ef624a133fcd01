/*
 * Holds the settings for the race about to be shown. Every property reads and writes a static
 * field, so all instances share one set of values, and data set through one instance before a
 * scene loads is seen by any instance injected later. eventKey and betType are public static, so
 * code can read them without an instance. Reset returns most values to their defaults.
 */
using strange.extensions.context.api;
using UnityLibrary.AssetBundles;
using BelnoRix.Networking;

namespace BelnoRix
{
	public class RaceContextData : IRaceContextData
	{
		public RaceContextData()
		{
		}

        #region Properties
        private static string sceneName = string.Empty;
		public string SceneName
		{ 
			get { return sceneName; }
			set { sceneName = value; }  
		}

		private static string[] assetBundleKeys = null;
		public string[] AssetBundleKeys 
		{ 
			get { return assetBundleKeys; } 
			set { assetBundleKeys = value; } 
		}

		/// <summary>
		/// Public static so RaceContextViewSelector can read it directly without an injected
		/// instance.
		/// </summary>
		public static ISportEventKey eventKey = null;
		public ISportEventKey EventKey 
		{
			get { return eventKey; } 
			set { eventKey = value; } 
		}

		public static BetType betType = BetType.Undefined;
		public BetType BetType 
		{
			get { return betType; } 
			set { betType = value; } 
		}

		private static long lastStake = 0;
		public long LastStake
		{
			get { return lastStake; }
			set { lastStake = value; }
		}

		private static float initTime = 0f;
		public float InitTime
		{
			get { return initTime; }
			set { initTime = value; }
		}

		private static float defaultDistance = 0f;
		public float DefaultDistance
		{
			get { return defaultDistance; }
			set { defaultDistance = value; }
		}

		private static bool useDefaultStartpoint = false;
		public bool UseDefaultStartpoint
		{
			get { return useDefaultStartpoint; }
			set { useDefaultStartpoint = value; }
		}

		private static GroundRecord.SurfaceType defaultSurfaceType = GroundRecord.SurfaceType.Undefined;
		public GroundRecord.SurfaceType DefaultSurfaceType
		{
			get { return defaultSurfaceType; }
			set { defaultSurfaceType = value; }
		}

		private static ILiveOddsProvider liveOddsProvider = null;
		public ILiveOddsProvider LiveOddsProvider
		{
			get { return liveOddsProvider; }
			set { liveOddsProvider = value; }
		}

        #endregion Properties

        #region Methods
		/// <summary>
		/// Reset leaves LastStake unchanged, so the last stake carries over to the next race; all
		/// other properties return to their initial values.
		/// </summary>
		public void Reset()
		{
			SceneName = string.Empty;
			AssetBundleKeys = null;
			EventKey = null;
			BetType = BetType.Undefined;
			InitTime = 0f;
			DefaultDistance = 0f;
			UseDefaultStartpoint = false;
			DefaultSurfaceType = GroundRecord.SurfaceType.Undefined;
			LiveOddsProvider = null;
		}
        #endregion Methods
    }
}
