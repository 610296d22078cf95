/*
 * Once the shell's bundle list is available, logs every bundle grouped by cache state, then starts
 * downloading all of them. For each finished bundle it logs the asset names, or the name and
 * response code on failure. It works entirely through the static ShellManager members and
 * DownloadingProgress events.
 */
using RENNOVIA.FileStorage;
using RENNOVIA.Services.Shell;
using RESTClient;
using UnityEngine;
using Debug = RENNOVIA.Services.Shell.Debug;

public class Tester : MonoBehaviour 
{
	private void Start () 
	{
        // Lists at once if the bundle list is already filled; otherwise it waits for OnUpdated.
        // The handler stays subscribed, so every later update lists and downloads again.
        if (ShellManager.All != null && ShellManager.All.Count > 0) ListAllBundles();
        else
        {
            Debug.Log("Bundle information was not loaded.");
            ShellManager.OnUpdated += ListAllBundles;
        }
	}

    private void OnDestroy()
    {
        ShellManager.OnUpdated -= ListAllBundles;
    }

    private void ListAllBundles()
    {
        string debugMsg = @"Data was updated! All AssetBundles:";
        foreach (BundleInfo bi in ShellManager.All)
            debugMsg += "\n   "+bi.ToDebugStr();

        // Debug here is the shell's own logger, whose Log accepts several parts.
        Debug.Log(debugMsg);

        debugMsg = @"Cached AssetBundles:";
        debugMsg += "\nThis bundles are downloaded and saved on device memory.";
        debugMsg += "\nThis bundles can be loaded very fast.";
        foreach (BundleInfo bi in ShellManager.Downloaded)
            debugMsg += "\n   " + bi.ToDebugStr();

        Debug.Log(debugMsg);

        debugMsg = @"Not cached AssetBundles:";
        debugMsg += "\nThis bundles is not downloaded. Loading will start from web.";
        foreach (BundleInfo bi in ShellManager.NotDownloaded)
            debugMsg += "\n   " + bi.ToDebugStr();

        Debug.Log(debugMsg);

        debugMsg = @"New AssetBundles:";
        debugMsg += "\nThis bundles is not downloaded at all or appears after config update.";
        foreach (BundleInfo bi in ShellManager.New)
            debugMsg += "\n   " + bi.ToDebugStr();

        Debug.Log(debugMsg);

        debugMsg = @"Start loading bundles:";
        debugMsg += "\nFor examle loading all bundles.";
        Debug.Log(debugMsg);
        foreach (BundleInfo bi in ShellManager.All)
        {
            // Each bundle gets three attempts with the default retry delay. A null return is only
            // logged; a progress object gets the completion handler.
            DownloadingProgress dp = ShellManager.DownloadBundle(bi, attempts: 3);

            if (dp == null)
            {
                debugMsg = @"Error in DownloadBundle!";
                debugMsg += "\nPosible reason: try to load not existed bundle.";
                debugMsg += "\nIf bundle exist in config you will get DownloadingProgress.";
                Debug.Log(debugMsg);
            }
            else
                dp.OnComplited += OnBundleDownloaded;         
        }
    }

    private void OnBundleDownloaded(DownloadingProgress downloadingProgress)
    {
        string msg = "";
        // A null result covers both a 404 and running out of attempts; responseCode tells the two
        // apart.
        if (downloadingProgress.result != null)
        {
            msg = "Bundle Name: \"" + downloadingProgress.result.name + "\" is dowloaded. It contains next Assets:";
            foreach (var name in downloadingProgress.result.GetAllAssetNames())
                msg += "\n   " + name;

            Debug.Log(msg, "\n");
        }
        else Debug.Log(@"Bandle """, downloadingProgress.name, @""" was not loaded. Response code: ", downloadingProgress.responseCode);
        
    }

       
}
