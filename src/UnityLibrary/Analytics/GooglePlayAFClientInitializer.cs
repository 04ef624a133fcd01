/*
 * AppsFlyer initializer for Android players: there it builds an AppsFlyerClient from the dev key
 * and app ID, and on every other platform it returns null, leaving the manager uninitialized.
 */
namespace UnityLibrary.Analytics
{
    using UnityEngine;

    public class GooglePlayAFClientInitializer : AppsFlyerClientInitializer
    {
        protected override IAppsFlyerClient GetClient()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                //init for AppsFlyerClient
                AppsFlyerClient client = new AppsFlyerClient();
                client.Init(devKey, appId);
                return client;
            }

            return null;
        }
    }
}
