// Stand-in for UnityEngine's QualitySettings (headless: levels and settings are kept, nothing is rendered).
namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable, Enable, ForceEnable
	}

	public enum BlendWeights
	{
		OneBone = 1, TwoBones = 2, FourBones = 4
	}

	public enum ShadowProjection
	{
		CloseFit, StableFit
	}

	public static class QualitySettings
	{
		private static int level = 2;

		// Unity's default quality levels; the mobile default is "Medium".
		public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			// Only the clamped index is kept, and applyExpensiveChanges is ignored, so the
			// settings below keep their values; Unity loads the chosen level's settings into them.
			level = Mathf.Clamp(index, 0, names.Length - 1);
		}

		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static int antiAliasing { get; set; }
		public static bool billboardsFaceCameraPosition { get; set; }
		public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
		public static float lodBias { get; set; } = 0.7f;
		public static int masterTextureLimit { get; set; }
		public static int maximumLODLevel { get; set; }
		public static int maxQueuedFrames { get; set; } = 2;
		public static int particleRaycastBudget { get; set; } = 64;
		public static int pixelLightCount { get; set; } = 1;
		public static bool realtimeReflectionProbes { get; set; }
		public static int shadowCascades { get; set; } = 1;
		public static float shadowDistance { get; set; } = 20f;
		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
		public static bool softVegetation { get; set; }
		public static int vSyncCount { get; set; } = 1;
	}
}
