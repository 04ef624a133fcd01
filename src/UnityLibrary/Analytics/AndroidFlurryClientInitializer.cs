/*
 * Flurry client initializer for Android: on an Android player it creates and initializes an
 * AndroidFlurryClient, picking the debug key on debug builds and the release key otherwise. On
 * other platforms it returns null, so the base class skips initializing the manager.
 */
namespace UnityLibrary.Analytics
{
    using UnityEngine;
    using UnityLibrary.Extensions;

    public class AndroidFlurryClientInitializer : FlurryClientInitializer
    {
        [SerializeField]
        private string apiKeyDebug = string.Empty;

        protected override void Awake()
        {
            base.Awake();

            this.Check("apiKeyDebug", !string.IsNullOrEmpty(apiKeyDebug), LogType.Warning);
        }

        protected override IFlurryClient GetClient()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                //init for AndroidFlurryClient
                AndroidFlurryClient client = new AndroidFlurryClient();
                client.Init(DebugManager.IsDebugBuild? apiKeyDebug : apiKey);
                return client;
            }

            return null;
        }
    }
}
