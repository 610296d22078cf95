/*
 * A delegate type for handlers that take one BundleDownloadEventArgs and return nothing.
 */
namespace RENNOVIA.RemoteAssets {
    public delegate void BundleDownloadEventHandler(BundleDownloadEventArgs args);
}
