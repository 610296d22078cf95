/*
 * Global entry point for screen fades. Run is called statically or through the "mg_uiRunFading"
 * message, and it forwards a mode and settings to an MgScreenFader. That fader comes from a prefab
 * loaded from Resources and created once on first use. The FadingView UI flag is set before the
 * attempt and cleared again when no controller instance exists.
 */
using UnityEngine;

using Mage.Effects;

public class MgScreenFaderController : GlobalSingletonBehaviour<MgScreenFaderController> {
  // ReSharper disable once InconsistentNaming
  public FadingParams fadingParams;

  GameObject _hFader;

  /// <summary>
  /// Clears the fading flag before calling Release.
  /// </summary>
  public static void Stop() {
    GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~MageAppUIViewMode.FadingView;
    Release(false);
  }

  /// <summary>
  /// Run the screen fading effect.
  /// </summary>
  /// <param name="aFadingParams">A fading parameters.</param>
  public static void Run(FadingParams aFadingParams) {
    if (aFadingParams.isAutoSetUIViewMode) GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= MageAppUIViewMode.FadingView;
    var fader = GlobalSingletonBehaviour<MgScreenFaderController>.instance;
    if (fader != null) {
      // Replaces the stored settings with a copy of the caller's, so later calls using only a mode
      // reuse these values.
      fader.fadingParams = aFadingParams.ShallowCopy();
      fader.OnFading(fader.fadingParams.mode);
    }
    else if (aFadingParams.isAutoSetUIViewMode) GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~MageAppUIViewMode.FadingView;
  }

  /// <summary>
  /// Run the screen fading effect.
  /// </summary>
  /// <param name="mode">A fading mode.</param>
  /// <param name="duration">Duration (&lt;=0 if default values are desired).</param>
  public static void Run(MageAppFadingMode mode, float duration = -1f) {
    // The flag is decided by this controller's stored copy, or by the app-wide fading settings
    // when no controller instance exists.
    var fader = GlobalSingletonBehaviour<MgScreenFaderController>.instance;
    var isAutoSet = fader != null ? fader.fadingParams.isAutoSetUIViewMode : AppSettings.instance.effect.fading.isAutoSetUIViewMode;
    if (isAutoSet)
      GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= MageAppUIViewMode.FadingView;
    if (fader != null) {
      // A positive duration overwrites the stored settings and stays in force for later runs.
      if (duration > 0.0f) fader.fadingParams.duration = duration;
      fader.OnFading(mode);
    }
    else if (isAutoSet)
      GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~MageAppUIViewMode.FadingView;
  }

  void OnFading(MageAppFadingMode fadingMode) {
    // The prefab is loaded and created only while no fader object exists; if loading or creating
    // fails, the call returns without fading.
    if (_hFader == null) {
      var prefab = Resources.Load<GameObject>("UI/MgScreenFader");
      if (prefab != null) _hFader = Instantiate(prefab);
      if (_hFader == null) return;
      _hFader.name = "_fvtAuto_" + prefab.name;
    }

    var fader = _hFader.GetComponent<MgScreenFader>();
    if (fader == null) return;
    // The mode is written into the stored settings, so the message path also keeps it for later
    // runs.
    fadingParams.mode = fadingMode;
    fader.Fading(fadingParams);
  }

  protected override void DoAwake() {
    base.DoAwake();
    // Starts from a copy of the app-wide fading settings so changes here don't alter AppSettings.
    fadingParams = AppSettings.instance.effect.fading.ShallowCopy();
    Messenger.AddListener<MageAppFadingMode>("mg_uiRunFading", OnFading);
  }

  protected override void DoDestroy() {
    // Removes the listener only when the event table still has the message key.
    if (Messenger.eventTable.ContainsKey("mg_uiRunFading")) Messenger.RemoveListener<MageAppFadingMode>("mg_uiRunFading", OnFading);
  }
}
