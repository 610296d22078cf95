// Hands out promo asset bundles: answers from the bundles already downloaded, else runs one CrossBundleLoader per
// bundle and calls every waiting requester when it completes.
using RENNOVIA.RemoteAssets;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
    public class CrossBundleManager
    {
        static CrossBundleManager _instance;
        /// <summary>
        /// Static cache keyed by bundle name plus ".unity3d"; it outlives instances and is emptied
        /// only when the singleton is first created.
        /// </summary>
        static readonly Dictionary<string, AssetBundle> _loaded = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Requesters waiting on a download that is still running, keyed by loader name rather than
        /// by bundle name.
        /// </summary>
        readonly Dictionary<string, List<Action<BundleDownloadEventArgs>>> _waiting = new Dictionary<string, List<Action<BundleDownloadEventArgs>>>();

        public event BundleDownloadEventHandler DownloadFailed;

        public static CrossBundleManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CrossBundleManager();
                _loaded.Clear();
            }
            return _instance;
        }

        public static bool CheckBundleLoaded(string fullName)
        {
            AssetBundle bundle;
            // An entry that holds a null bundle counts as not loaded, so a finished download that
            // produced no bundle is requested again.
            return _loaded.TryGetValue(fullName, out bundle) && bundle != null;
        }

        public void GetAssetBundleWithCallback(string bundle, Action<BundleDownloadEventArgs> ok)
        {
            Request(bundle, StringUtility.GetBundleLoaderName(bundle), ok, null);
        }

        public void GetAssetBundleWithCallbacks(string bundle, Action<BundleDownloadEventArgs> ok, Action<BundleDownloadEventArgs> fail)
        {
            Request(bundle, StringUtility.GetInappBundleLoaderName(bundle), ok, fail);
        }

        void Request(string bundle, string loaderName, Action<BundleDownloadEventArgs> ok, Action<BundleDownloadEventArgs> fail)
        {
            string fullName = bundle + ".unity3d";
            if (CheckBundleLoaded(fullName))
            {
                // A cached bundle is answered at once and synchronously, with progress 1 and no
                // loader.
                ok(new BundleDownloadEventArgs(fullName, string.Empty, 0f, 1f, _loaded[fullName]));
                return;
            }
            string key = loaderName;
            List<Action<BundleDownloadEventArgs>> list;
            if (_waiting.TryGetValue(key, out list))
            {
                // A request for a download that is already running only adds its ok callback to
                // the list; its fail callback is not kept.
                list.Add(ok);
                return;
            }
            list = new List<Action<BundleDownloadEventArgs>> { ok };
            _waiting.Add(key, list);
            var loader = new GameObject(loaderName).AddComponent<CrossBundleLoader>();
            loader.DownloadCompleted += args =>
            {
                _loaded[fullName] = args.bundle;
                // The waiting entry is removed before the callbacks run, so a callback that asks
                // for the same bundle is answered from the cache.
                _waiting.Remove(key);
                foreach (var cb in list)
                {
                    cb(args);
                }
            };
            loader.DownloadFailed += args =>
            {
                // On failure the manager-wide event fires first, then the fail callback of the
                // request that started this loader; the list stays in _waiting.
                if (DownloadFailed != null)
                {
                    DownloadFailed(args);
                }
                if (fail != null)
                {
                    fail(args);
                }
            };
            loader.Run(bundle);
        }
    }
}
