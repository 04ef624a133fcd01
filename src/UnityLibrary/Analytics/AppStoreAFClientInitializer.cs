/*
 * AppsFlyer initializer for the iPhone player: there it builds an AppsFlyerClient from the
 * inspector's dev key and app ID, and elsewhere it returns null, so no manager is initialized.
 */
namespace UnityLibrary.Analytics
{
    using UnityEngine;

    public class AppStoreAFClientInitializer : AppsFlyerClientInitializer
    {
        protected override IAppsFlyerClient GetClient()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // init for AppsFlyerClient
                AppsFlyerClient client = new AppsFlyerClient();
                client.Init(devKey, appId);
                return client;
            }

            return null;
        }
    }
}
