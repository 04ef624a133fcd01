/*
 * Flurry initializer whose GetClient always returns null, so the base Start never initializes the
 * manager; Awake still warns when the debug key is empty.
 */
namespace UnityLibrary.Analytics
{
    using UnityEngine;
    using UnityLibrary.Extensions;

    public class IosFlurryClientInitializer : FlurryClientInitializer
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
            return null;
        }
    }
}
