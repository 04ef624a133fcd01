/*
 * Applies a skybox material chosen by weather. The weather info's SkyboxTemplate is formatted with
 * the configured skyboxName to build a path. The material is taken from the asset bundle named by
 * assetBundleKey, or from Resources when there is no bundle manager or no bundle. SetWeather may
 * be called before Start; in that case the info is stored and applied once Start has run.
 */
using System;
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary.AssetBundles;
using UnityLibrary.Extensions;

namespace BelnoRix
{
    public class WeatherEffectManager : View
    {
        [SerializeField]
        private string skyboxName = string.Empty;
        [SerializeField]
        protected string assetBundleKey = string.Empty;
        [Inject]
        public IAssetBundlesManager AssetBundlesManager { get; set; }

        /// <summary>
        /// setOnStart records that SetWeather arrived before Start, isStarted turns true in Start,
        /// and weatherInfo keeps the last info passed in.
        /// </summary>
        private bool setOnStart;
        private bool isStarted = false;
        private WeatherRecord.Info weatherInfo;

        protected override void Awake()
        {
            base.Awake();
            if (this.Check("skyboxName", !string.IsNullOrEmpty(this.skyboxName)))
            {
                this.Check("skyboxName' contains symbol '\\", !this.skyboxName.Contains("\\"));
                this.Check("RenderSettings.skybox", RenderSettings.skybox == null);
            }
            this.Check("assetBundleKey", !string.IsNullOrEmpty(this.assetBundleKey));
        }

        protected override void Start()
        {
            base.Start();
            this.Check("AssetBundlesManager", this.AssetBundlesManager != null);
            this.isStarted = true;
            if (this.setOnStart)
            {
                this.SetWeather(this.weatherInfo);
            }
        }
        
        public void SetWeather(WeatherRecord.Info weatherInfo)
        {
            this.weatherInfo = weatherInfo;

            // Before Start the info is only stored; Start calls this method again with it.
            if (!this.isStarted)
            {
                this.setOnStart = true;
                return;
            }

            if (weatherInfo == null)
            {
                Debug.LogWarning("WeatherEffectManager failed set weather due to null WeatherRecord.Info");
                return;
            }

            if (string.IsNullOrEmpty(this.skyboxName))
            {
                return;
            }

            // The template's {0} placeholder receives skyboxName.
            this.SetSkybox(string.Format(weatherInfo.SkyboxTemplate, this.skyboxName));
        }

        private bool SetSkybox(string skyboxPath)
        {
            // Normalizes separators so that the last-slash search below and Resources paths both
            // see forward slashes.
            skyboxPath = skyboxPath.Replace(@"\", "/");

            if (this.AssetBundlesManager == null)
            {
                return SetSkyboxFromResources(skyboxPath);
            }
            // When the manager has no bundle for the key, Resources is tried, and the warning is
            // logged only if that also fails.
            var bundle = this.AssetBundlesManager.GetAssetBundle(this.assetBundleKey);
            if (bundle == null)
            {
                var isSkyboxFound = SetSkyboxFromResources(skyboxPath);
                 if (!isSkyboxFound)
                 {
                     Debug.LogWarningFormat(this, "SkyboxManager failed to load '{0}' skybox due to failed to get AssetBundle with '{1}' key", skyboxPath, this.assetBundleKey);
                 }
                return isSkyboxFound;
            }

            // The asset name is the text after the last slash, so "Skies/Rain/Clear" gives
            // "Clear". With no slash, LastIndexOf returns -1, the start index becomes 0 and the
            // whole path is used.
            int slashIndex = skyboxPath.LastIndexOf("/") + 1;
            string assetName = skyboxPath.Substring(slashIndex, skyboxPath.Length - slashIndex);
            Material mat = bundle.LoadAsset<Material>(assetName);
            if (mat == null)
            {
                Debug.LogWarningFormat(this, "SkyboxManager failed to load '{0}' skybox", assetName);
                return false;
            }
            RenderSettings.skybox = mat;
            Debug.LogFormat("SkyboxManager applyed '{0}' skybox from AssetBundle", assetName);
            return true;
        }

        /// <summary>
        /// Loads by path relative to a Resources folder; a missing asset, or one that is not a
        /// Material, returns false and leaves the current skybox in place.
        /// </summary>
        private static bool SetSkyboxFromResources(string skyboxPath)
        {
            var mat = Resources.Load(skyboxPath) as Material;
            if (mat == null)
            {
                Debug.LogWarningFormat("SkyboxManager failed to load '{0}' skybox from resources", skyboxPath);
                return false;
            }
            Debug.LogFormat("SkyboxManager applyed '{0}' skybox from resources", skyboxPath);
            RenderSettings.skybox = mat;
            return true;
        }
    }
}
