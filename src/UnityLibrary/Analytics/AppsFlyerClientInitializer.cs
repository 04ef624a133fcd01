/*
 * Base component that connects an AppsFlyer client to the IAppsFlyerManager on the same
 * GameObject. Awake finds the manager and warns about missing configuration. Start, which Unity
 * runs after Awake, asks the subclass for a platform client and hands it to the manager.
 */
namespace UnityLibrary.Analytics
{
    using UnityEngine;
    using UnityLibrary.Extensions;

    public abstract class AppsFlyerClientInitializer : MonoBehaviour
    {
        private IAppsFlyerManager analyticsManager;

        [SerializeField]
        protected string devKey = string.Empty;

      [SerializeField]
        protected string appId = string.Empty;

        [SerializeField]
        protected bool trackDebugBuild = true;

        //
        // MonoBehaviour implementation
        //

        protected virtual void Awake()
        {
            analyticsManager = GetComponent<IAppsFlyerManager>();
            this.Check("IAppsFlyerManager component", analyticsManager != null, LogType.Warning);
            this.Check("devKey", !string.IsNullOrEmpty(devKey), LogType.Warning);
            this.Check("appId", !string.IsNullOrEmpty(appId), LogType.Warning);
        }

        protected virtual void Start()
        {
            // Check if we don't want to track debug build
            if (!trackDebugBuild && DebugManager.IsDebugBuild)
            {
                // With debug tracking off, a debug build disables this component and never
                // initializes the manager.
                enabled = false;
                return;
            }

            if (analyticsManager == null)
                return;

            IAppsFlyerClient client = GetClient();
            // A null client means the subclass has no client for this platform, and the manager
            // stays uninitialized.
            if (client != null)
                analyticsManager.Init(client);
        }

        protected abstract IAppsFlyerClient GetClient();
    }
}
