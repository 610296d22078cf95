/*
 * Holds two pieces of the remote asset layer. The first is an immutable event payload describing
 * one bundle download: its name, message, size, progress and, optionally, the loaded bundle. The
 * second is a one-shot component that rebinds the shaders of materials under its object. That
 * component works once in Start and then removes itself, so it only affects renderers found at
 * that moment.
 */
#region RENNOVIA.RemoteAssets
namespace RENNOVIA.RemoteAssets
{
#region BundleDownloadEventArgs
#pragma warning disable 0436
  using System;
  using UnityEngine;

  /// <summary>
  /// Values are fixed at construction and exposed read-only; bundle stays null unless the caller
  /// passes one.
  /// </summary>
  public class BundleDownloadEventArgs : EventArgs
  {
    private readonly string      _bundleName;
    private readonly float       _downloadSize;
    private readonly float       _downloadProgress;
    private readonly string      _message;
    private readonly AssetBundle _bundle;

    public BundleDownloadEventArgs(string name, string message,
      float downloadSize, float downloadProgress, AssetBundle bundle = null)
    {
      _bundleName = name;
      _downloadSize = downloadSize;
      _downloadProgress = downloadProgress;
      _message = message;
      _bundle = bundle;
    }

    public string bundleName
    {
      get { return _bundleName; }
    }

    public float downloadSize
    {
      get { return _downloadSize; }
    }

    public float downloadProgress
    {
      get { return _downloadProgress; }
    }

    public string message
    {
      get { return _message; }
    }

    public AssetBundle bundle
    {
      get { return _bundle; }
    }
  }

#pragma warning restore 0436
#endregion BundleDownloadEventArgs
}
#endregion RENNOVIA.RemoteAssets

#region RENNOVIA.RemoteAssets.Utils
namespace RENNOVIA.RemoteAssets.Utils
{
  using UnityEngine;

#region ReApplyShadersBehaviour
#pragma warning disable 0436
  public class ReApplyShadersBehaviour : MonoBehaviour
  {
    void Start()
    {
      Apply();
    }

    void Apply()
    {
      // This overload skips inactive renderers, so only active ones on this object and its
      // children are processed.
      Renderer[] rens = GetComponentsInChildren<Renderer>();
      foreach (Renderer ren in rens)
      {
        // Save
        Material[] ms_save = ren.sharedMaterials;
        // Shader names are captured first, then each material gets the shader Shader.Find resolves
        // for the same name, which is null when no shader by that name is available. Null material
        // slots are skipped in both passes.
        string[] ms_names = new string[ms_save.Length];
        for (int n = 0; n < ms_save.Length; n++)
        {
          if (ms_save[n] != null)
            ms_names[n] = ms_save[n].shader.name;
        }

        // Recovery
        for (int n = 0; n < ms_save.Length; n++)
        {
          // Shared materials are changed, so every renderer using the same material sees the new
          // shader.
          if (ms_save[n] != null)
            ms_save[n].shader = Shader.Find(ms_names[n]);
        }
      }

      // Kill self
      Destroy(this);
    }
  }

#pragma warning restore 0436
#endregion ReApplyShadersBehaviour
}
#endregion RENNOVIA.RemoteAssets.Utils
