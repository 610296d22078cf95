/*
 * Maintains static lists of content bundles from the configuration that ConfigManager publishes.
 * Init subscribes OnConfigUpdated to ConfigManager.OnUpdated and starts RemoteSettingsManager and
 * ConfigManager. Each configuration update rebuilds All, Downloaded and NotDownloaded by checking
 * Unity's cache for each bundle's name and hash, clears cached versions of earlier entries,
 * recomputes New, writes it to MgLocalPrefs, then raises OnUpdated. DownloadBundle resolves the
 * bundle and its version entry and returns a DownloadingProgress whose completion handler moves a
 * successful bundle into Downloaded and out of NotDownloaded and New. Every list is null until the
 * first update, and Init must run first so localPrefs is set before anything is saved.
 */
using System;
using System.Collections.Generic;
using System.Text;

using RENNOVIA.FileStorage;

using Cache = UnityEngine.Caching;
using Hash128 = UnityEngine.Hash128;
using JsonUT = UnityEngine.JsonUtility;

namespace RENNOVIA.Services.Shell
{
    public static class ShellManager
    {
        #region :: VARIABLES
        static private readonly string L_ALL = "SM_L_A";
        static private readonly string L_DOWNLOADED = "SM_L_D"; // not used
        static private readonly string L_NOTDOWNLOADED = "SM_L_ND"; // not used
        /// <summary>
        /// Key under which New is stored as JSON in localPrefs, and read back from when New is
        /// empty at update time.
        /// </summary>
        static private readonly string L_NEW = "SM_L_N";

        /// <summary>
        /// Null until the first configuration update; each update assigns a fresh list rather than
        /// editing this one.
        /// </summary>
        static public List<BundleInfo> All { get; private set; }
        static public List<BundleInfo> Downloaded { get; private set; }
        static public List<BundleInfo> NotDownloaded { get; private set; }
        static public List<BundleInfo> New { get; private set; }

        // Save last information about versions from server
        static private MgLocalPrefs localPrefs;

        static private bool isInited;
        #endregion

        #region :: SUBSCRIBING ON EVENTS
        public delegate void OnUpdatedContainer();
        /// <summary>
        /// Backing delegate for OnUpdated; invoked from OnConfigUpdated once the lists are rebuilt.
        /// </summary>
        static private OnUpdatedContainer copyOfOnUpdated;
        static public event OnUpdatedContainer OnUpdated
        {
            add
            {
                // Lock-free subscribe: combine the handler with the delegate last read and publish
                // it with CompareExchange; if another thread replaced the field meanwhile, the
                // returned value differs and the loop retries with it, so no concurrent
                // subscription is lost.
                var target = copyOfOnUpdated;
                OnUpdatedContainer onUpdated;
                do
                {
                    onUpdated = target;
                    target = System.Threading.Interlocked.CompareExchange(ref copyOfOnUpdated, onUpdated + value, onUpdated);
                }
                while (target != onUpdated);

            }
            remove
            {
                // Same retry loop as add, removing the handler instead of combining it.
                var target = copyOfOnUpdated;
                OnUpdatedContainer onUpdated;
                do
                {
                    onUpdated = target;
                    target = System.Threading.Interlocked.CompareExchange(ref copyOfOnUpdated, onUpdated - value, onUpdated);
                }
                while (target != onUpdated);

            }
        }

        /// <summary>
        /// Cached handler instance, so the delegate subscribed to ConfigManager.OnUpdated is
        /// created only once.
        /// </summary>
        static private ConfigManager.OnUpdatedContainer onConfigUpdated;
        #endregion

        #region :: INITIALIZATION
        static public void Init()
        {
            // Repeat calls return here, so the handler is never subscribed twice.
            if (isInited)
            {
                return;
            }
            isInited = true;
            Debug.Log("ShellManager: Init: Start initialization...");
            // Must be assigned before any update arrives, because SaveBundleInfoList and
            // LoadBundleInfoList both use it.
            localPrefs = MgLocalPrefs.instance;
            if (onConfigUpdated == null)
            {
                onConfigUpdated = new ConfigManager.OnUpdatedContainer(OnConfigUpdated);
            }
            // Subscribed before the two Init calls below, so an update raised while they run still
            // reaches OnConfigUpdated.
            ConfigManager.OnUpdated += onConfigUpdated;
            RemoteSettingsManager.Init();
            ConfigManager.Init();
        }
        #endregion

        #region :: API
        // Start downloading one bundle. Return DownloadingProgress instance for tracking progress
        static public DownloadingProgress DownloadBundle(BundleInfo bundleInfo, int attempts = 1)
        {
            // Null or nameless input, or no listed version fitting the app (so no path), returns null without logging.
            if (bundleInfo == null || string.IsNullOrEmpty(bundleInfo.Name) || RemoteSettingsManager.GetCompatibleAppVersion == null)
            {
                return null;
            }
            // Needs at least one configuration update, since All is null until then; matching uses
            // BundleInfo.Equals, so the instance passed in need not be the one stored in All.
            var targetBundleInfo = All.Find((x) => {return x.Equals(bundleInfo);});
            if(targetBundleInfo != null)
            {
                // A bundle that is in All but has no version entry falls through to the "Can't
                // find" log and returns null.
                var targetBundleVersion = ConfigManager.bundleVersions.Find(targetBundleInfo);
                if(targetBundleVersion != null)
                {
                    var targetUrl = PathUtil.GetBundlePath(targetBundleInfo);
                    // A factory rather than one request, so DownloadingProgress can obtain a fresh
                    // request for each try; it captures the URL, hash and CRC resolved here.
                    Func<RESTClient.RestRequest> GetNewRestRequest = () =>
                    {
                        return CreateRestRequest(targetUrl, Hash128.Parse(targetBundleVersion.Hash),targetBundleVersion.CRC);
                    };

                    var restRequest = GetNewRestRequest();
                    if (restRequest != null)
                    {
                        Debug.Log("ShellManager: DownloadingProgress: Start loading bundle ", targetBundleVersion.ToDebugStr(true));
                        var newDownloadingProgress = new DownloadingProgress(
                            restRequest,
                            targetBundleVersion,
                            GetNewRestRequest,
                            attempts,
                            5f
                            );
                        // Completion runs OnBundleDownloaded, which touches the lists only on
                        // success or when no attempts remain.
                        newDownloadingProgress.OnComplited += OnBundleDownloaded;
                        return newDownloadingProgress;
                    }
                    else
                    {
                        Debug.Log("ShellManager: DownloadingProgress: Can't create request for bundle: ", bundleInfo.ToDebugStr(true));
                        return null;
                    }
                }
            }
            Debug.Log("ShellManager: DownloadingProgress: Can't find bundle: ", bundleInfo.ToDebugStr(true));            
            return null;
        }
        #endregion

        #region :: ROUTINES OF BUNDLE DOWNLOADING
        static private RESTClient.RestRequest CreateRestRequest(string path,Hash128 hash128,uint crc)
        {
            return FileLoader.GetAssetBundleRequest(FileLoader.LoadSet.SHELL, 
                path,
                hash128,
                crc
                );
        }
        static private void OnBundleDownloaded(DownloadingProgress downloadingProgress)
        {
            // Try to do it again
            if (downloadingProgress.Attempts > 0 && downloadingProgress.responseCode != System.Net.HttpStatusCode.OK)
            {
                Debug.Log("ShellManager: OnBundleDownloaded: Downloading bundle is failded. ", downloadingProgress.bundleInfo.ToDebugStr(false), "  Attempts left:", downloadingProgress.Attempts);
                return;
           }

            var bundleInfo = All.Find(x => x.Name == downloadingProgress.name && x.Subpath == downloadingProgress.bundleSubpath) ?? downloadingProgress.bundleInfo;
            if (downloadingProgress.responseCode == System.Net.HttpStatusCode.OK && downloadingProgress.result != null) // 200 with no bundle (CRC mismatch) is a failure
            {
                // Success moves the bundle from NotDownloaded to Downloaded and out of New, and
                // the shorter New is persisted at once; the entry of All is used, as lists compare BundleVersions.
                if (!Downloaded.Contains(bundleInfo)) Downloaded.Add(bundleInfo);
                NotDownloaded.Remove(bundleInfo);
                New.Remove(bundleInfo);
                SaveBundleInfoList(New,L_NEW);
                Debug.Log("ShellManager: OnBundleDownloaded: Downloading bundle is finished.", bundleInfo.ToDebugStr(true));
            }
            else
            {
                Debug.Log("ShellManager: OnBundleDownloaded: Downloading Error!. Code: ", downloadingProgress.responseCode, "; ", bundleInfo.ToDebugStr(true));
            }
        }
        #endregion

        #region :: CONFIG EVENT HANDLERS
        // When Bundle Config was changed we must to update lists with parsed bundles
        static private void OnConfigUpdated(BundleVersions bundleVersions)
        {
            // Lists are rebuilt before listeners run, so handlers see the new contents.
            UpdateBundlesLists();
            if (copyOfOnUpdated != null)
            {
                copyOfOnUpdated();
            }
        }
        #endregion 

        #region :: UPDATING OF MARKERS
        static private void UpdateBundlesLists()
        {
            var targetBundleVersions = ConfigManager.bundleVersions;
            // Without a configuration the existing lists are kept unchanged and nothing is
            // evicted.
            if (targetBundleVersions == null || targetBundleVersions.VersionsInfo == null)
            {
                return;
            }

            // Snapshot of the previous catalogue, used as the baseline by both follow-up steps,
            // compared against the new All (eviction) and NotDownloaded (New); it is null on
            // the first update, which makes eviction skip and sends the New step into its
            // first-update branch.
            var old_bundleInfos = All;

            All = new List<BundleInfo>(targetBundleVersions.VersionsInfo.Length);
            Downloaded = new List<BundleInfo>(All.Count);
            NotDownloaded = new List<BundleInfo>(All.Count);

            var log = new StringBuilder("ShellManager: UpdateBundlesLists: ", 300);
            foreach (BundleVersion bv in targetBundleVersions.VersionsInfo)
            {
                All.Add(bv);
                // Cache lookup by bundle name and the version's parsed hash; each entry lands in
                // exactly one of Downloaded or NotDownloaded, logged with "+" or "-".
                if (Cache.IsVersionCached(bv.Name, Hash128.Parse(bv.Hash)))
                {
                    Downloaded.Add(bv);
                    log.Append("\n + ");
                }
                else
                {
                    NotDownloaded.Add(bv);
                    log.Append("\n - ");
                }
                log.Append("\"");
                log.Append(bv.Name);
                log.Append("\"");

            }
            Debug.Log(log.ToString());

            // Remove not actual bundles from cache
            RemoveOldBundlsFromCache(old_bundleInfos, All);
            // Update list of New Bundles
            // But first of all we must to check list "New" from Local Preferences  
            UpdateListOfNewBundles(old_bundleInfos, NotDownloaded);
        }
        /// <summary>
        /// Calls Caching.ClearAllCachedVersions for every entry of the first list that the second
        /// does not contain, e.g. old [A,B,C] against [B] clears A and C; nothing is cleared when
        /// either list is null or empty.
        /// </summary>
        static private void RemoveOldBundlsFromCache(List<BundleInfo> old_bundleInfos,List<BundleInfo> new_bundleInfos)
        {
            if (old_bundleInfos == null || new_bundleInfos == null || old_bundleInfos.Count == 0 || new_bundleInfos.Count == 0)
            {
                return;
            }

            var log = new StringBuilder("ShellManager: RemoveOldBundlsFromCache: Removed:");

            foreach (BundleInfo oldBI in old_bundleInfos)
            {
                if (!new_bundleInfos.Contains(oldBI))
                {
                    log.Append("\n   ");
                    log.Append(oldBI.Name);
                    Cache.ClearAllCachedVersions(oldBI.Name); // Remove from Cache
                }
            }
            Debug.Log(log.ToString());
        }
        /// <summary>
        /// Recomputes New from the current New (or the copy stored under L_NEW when that is null or
        /// empty), the previous catalogue and the comparison list.
        /// </summary>
        static private void UpdateListOfNewBundles(List<BundleInfo> old_bundleInfos, List<BundleInfo> new_bundleInfos)
        {

            List<BundleInfo> prev_New = New;
            if (prev_New == null || prev_New.Count == 0)
            {  // Load "list of new" from Local Preferences
               // prev_New is passed by ref: the helper clears and nulls it first, so it ends as
               // the parsed stored list, or null when nothing usable is stored.
               LoadBundleInfoList(ref prev_New, L_NEW);
            }

            // With no comparison list the previous New is kept, but the stored copy is erased.
            if (new_bundleInfos == null)
            {
                New = prev_New;
                SaveBundleInfoList(null, L_NEW);
                Debug.Log("ShellManager: UpdateListOfNewBundles: List \" New\":", ListToDebugLog(New));
                return;
            }

            // OLD is null or empty
            if (old_bundleInfos == null || old_bundleInfos.Count == 0)
            {                                
                // First update of the session: every entry of the comparison list is appended to
                // the previous New in place of its stored copy (matched by name and subpath, as the
                // stored copy carries no hash), and the result is saved.
                if (prev_New == null)
                {
                    prev_New = new List<BundleInfo>(new_bundleInfos);
                }
                else
                {
                    prev_New.RemoveAll(x => new_bundleInfos.Exists(item => item.Name == x.Name && item.Subpath == x.Subpath));
                    prev_New.AddRange(new_bundleInfos);
                }
                New = prev_New;
                SaveBundleInfoList(New, L_NEW);
                Debug.Log("ShellManager: UpdateListOfNewBundles: List \" New\":", ListToDebugLog(New));
                return;
            }

            if (prev_New == null)
            {
                prev_New = new List<BundleInfo>();
            }
            // Usual case: entries no longer in the comparison list drop out, and its entries
            // absent from the previous catalogue are added. Example: old All [A,B,C], New [B],
            // comparison [B,D] keeps B and adds D, giving [B,D], which is then saved.
            prev_New.RemoveAll((item) => { return !new_bundleInfos.Contains(item); });
            foreach(BundleInfo item in new_bundleInfos)
            {
                if(!old_bundleInfos.Contains(item))
                {
                    prev_New.Add(item);
                }
            }

            New = prev_New;
            SaveBundleInfoList(New, L_NEW);
            Debug.Log("ShellManager: UpdateListOfNewBundles: List \" New\":\n", ListToDebugLog(New));

        }
        #endregion

        #region :: PARSING PART OF UPDATING
        #region :: LOCAL PREFERENCES PART
        /// <summary>
        /// A null or empty list erases the key, otherwise stores the JsonUtility text
        /// of the list; every call flushes localPrefs immediately.
        /// </summary>
        private static void SaveBundleInfoList(List<BundleInfo> bundleInfos, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            if (bundleInfos == null || bundleInfos.Count == 0)
            {
                localPrefs.DeleteKey(key);
            }
            else
            {
                var data = JsonUT.ToJson(new RESTClient.Wrapper<BundleInfo> { array = bundleInfos.ToArray() });
                localPrefs.SetValue<string>(key, data);
            }
            localPrefs.Save(true);
        }
        /// <summary>
        /// Always drops the caller's list first (Clear also empties the referenced object, which
        /// may be New itself), so a missing key, empty value or parse exception leaves the ref
        /// null.
        /// </summary>
        private static void LoadBundleInfoList(ref List<BundleInfo> bundleInfos, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            if (bundleInfos != null)
            {
                bundleInfos.Clear();
                bundleInfos = null;
            }
            string data = string.Empty;
            if (!localPrefs.GetValue<string>(key, ref data) || string.IsNullOrEmpty(data))
            {
                return;
            }
            try
            {
                bundleInfos = new List<BundleInfo>(JsonUT.FromJson<RESTClient.Wrapper<BundleInfo>>(data).array);
            }
            catch (Exception)
            {
                Debug.Log("ShellManager: SaveBundleInfoList: Can't pase data for key \"", key, "\"");
            }
        }
        #endregion

        #region :: DEBUG LOG
        /// <summary>
        /// Returns "null", "empty", or one indented line per entry; the capacity assumes about 30
        /// characters each.
        /// </summary>
        private static string ListToDebugLog(List<BundleInfo> bundleInfos)
        {               
            if (bundleInfos == null)
            {
                return "null";
            }
            if (bundleInfos.Count == 0)
            {
                return "empty";
            }
            var log = new StringBuilder(bundleInfos.Count * 30);
            foreach (BundleInfo item in bundleInfos)
            {
                if (bundleInfos != null)
                {
                    log.Append("\n   ");
                    log.Append(item.ToDebugStr(true));
                }
            }
            return log.ToString();
        }
        #endregion
        #endregion
    }
}
