/*
 * Implements IAssetBundlesManager and IGuiDebug with fixed empty answers: queries return false,
 * null or zero, mutating calls do nothing, and no bundle is ever stored. One shared object is
 * created lazily and exposed through Instance. Only LoadAssetBundle reaches other code, by handing
 * its callback to EventSender.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using UnityLibrary.Network;

namespace UnityLibrary.AssetBundles
{
    public class AssetBundlesManagerStub : IAssetBundlesManager, IGuiDebug
    {
        public AssetBundlesManagerStub()
        {
        }

        /// <summary>
        /// Built on the first read and returned on every later read. The public constructor can
        /// still make separate objects.
        /// </summary>
        public static IAssetBundlesManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AssetBundlesManagerStub();
                }
                return instance;
            }
        }

        /// <summary>
        /// A zero size, so a debug layout that sizes by this hint gives it no area.
        /// </summary>
        Vector2 IGuiDebug.GuiSizeHint
        {
            get
            {
                return Vector2.zero;
            }
        }

        void IGuiDebug.UpdateGui(Rect viewport)
        {
        }

        bool IAssetBundlesManager.ContainsAssetBundle(string key)
        {
            return false;
        }

        IDownloadTransaction IAssetBundlesManager.LoadAssetBundle(string key, Action<AssetBundle> onLoaded)
        {
            // onLoaded goes to EventSender with a null bundle, and the method returns no
            // transaction.
            EventSender.SendEvent<AssetBundle>(onLoaded, null);
            return null;
        }

        /// <summary>
        /// Unlike LoadAssetBundle, this never touches onLoaded. It only returns null.
        /// </summary>
        public IDownloadTransaction LoadAssetBundles(IEnumerable<string> keys, Action<IEnumerable<AssetBundle>> onLoaded)
        {
            return null;
        }

        AssetBundle IAssetBundlesManager.GetAssetBundle(string key)
        {
            return null;
        }

        bool IAssetBundlesManager.AddAssetBundle(string key, string url, uint version, string group)
        {
            return false;
        }

        void IAssetBundlesManager.RemoveAllExcept(string group, IEnumerable<string> usedKeys)
        {
        }

        void IAssetBundlesManager.UnloadAll()
        {
        }

        void IAssetBundlesManager.Unload(string key)
        {
        }

        /// <summary>
        /// Zero, matching the two preloading flags below, which are both false.
        /// </summary>
        int IAssetBundlesManager.MaxPreloadedAssetBundlesCount
        {
            get { return 0; }
        }

        void IAssetBundlesManager.SetPreloadedAssetBundles(IEnumerable<string> keys)
        {
        }

        bool IAssetBundlesManager.IsAssetBundleCached(string key)
        {
            return false;
        }

        bool IAssetBundlesManager.IsAssetBundleLoading(string key)
        {
            return false;
        }

        bool IAssetBundlesManager.IsPreloadingEnabledViaCarrierDataNetwork
        {
            get { return false; }
        }

        bool IAssetBundlesManager.IsPreloadingEnabled
        {
            get { return false; }
        }

        void IAssetBundlesManager.SetRequiredAssetBundles(IEnumerable<string> keys)
        {
        }

        private static AssetBundlesManagerStub instance = null;
    }
}
