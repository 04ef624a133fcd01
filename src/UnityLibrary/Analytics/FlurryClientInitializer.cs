/*
 * Base component that finds the IFlurryManager on the same GameObject in Awake, warning when it or
 * the API key is missing. In Start it passes the client built by the subclass to the manager, and
 * does nothing when the manager is missing or the subclass returns null.
 */
namespace UnityLibrary.Analytics
{
    using UnityEngine;
    using UnityLibrary.Extensions;

    public abstract class FlurryClientInitializer : MonoBehaviour
    {
        private IFlurryManager analyticsManager;

        [SerializeField]
        protected string apiKey = string.Empty;

         //
        // MonoBehaviour implementation
        //

        protected virtual void Awake()
        {
            analyticsManager = GetComponent<IFlurryManager>();
            this.Check("IFlurryManager component", analyticsManager != null, LogType.Warning);
            this.Check("apiKey", !string.IsNullOrEmpty(apiKey), LogType.Warning);
        }

        protected virtual void Start()
        {
            if (analyticsManager == null)
                return;

            IFlurryClient client = GetClient();
            if (client != null)
                analyticsManager.Init(client);
        }

        protected abstract IFlurryClient GetClient();
    }
}
