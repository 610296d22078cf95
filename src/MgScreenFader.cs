/*
 * Fades a full-screen GUITexture between a colour and its transparent form over a set time. Fading
 * stores a copy of the settings, sets start and end colours and arms the effect. The next Update
 * takes the start time, and later frames interpolate until the end time passes. Awake must run
 * first, since it fetches the texture and the shared AppState.
 */
using UnityEngine;
using Mage.Effects;

public class MgScreenFader : MonoBehaviour {
  public FadingParams _fading;

  GUITexture _guiTexture;
  bool _suspend;
  bool _isDone;
  bool _start;
  float _startTime;
  float _endTime;
  float _duration;

  Color _colorFadeStart;
  Color _colorFadeEnd;

  AppState _appState;

  public void Fading(FadingParams fadingParam) {
    _fading = fadingParam.ShallowCopy();
    var color = _fading.color;
    color.a = 0f;
    // Out modes go from transparent to the full colour; any other mode runs the reverse.
    if (_fading.mode == MageAppFadingMode.Out || _fading.mode == MageAppFadingMode.OutContinued) {
      _colorFadeStart = color;
      _colorFadeEnd = _fading.color;
      _guiTexture.color = color;
    }
    else {
      _colorFadeStart = _fading.color;
      _colorFadeEnd = color;
      _guiTexture.color = _fading.color;
    }

    if (!_guiTexture.enabled) _guiTexture.enabled = true;
    // Sets the FadingView flag on the shared UI mode, which Update clears when the fade ends.
    if (_fading.isAutoSetUIViewMode) _appState.uiViewMode |= MageAppUIViewMode.FadingView;
    _suspend = false;
    _start = true;
  }

  void Awake() {
    _guiTexture = gameObject.GetComponent<GUITexture>();
    _guiTexture.pixelInset = new Rect(0, 0, Screen.width, Screen.height);
    _guiTexture.color = Color.clear;
    _guiTexture.enabled = false;
    _suspend = true;
    _isDone = false;
    _appState = GlobalSingletonBehaviour<AppState>.instance;
  }

  void Update() {
    if (_suspend) return;
    // Timing starts on the first Update after Fading, not at the call itself.
    if (_start) {
      _start = false;
      _startTime = Time.time;
      _endTime = _startTime + _fading.duration;
      _duration = _endTime - _startTime;
    }

    var now = Time.time;
    if (now > _endTime) {
      _guiTexture.color = _colorFadeEnd;
      _suspend = true;
      if (_fading.isAutoSetUIViewMode) _appState.uiViewMode &= ~MageAppUIViewMode.FadingView;

      // Only the plain In and Out modes hide the texture afterwards; continued modes keep it shown
      // in the end colour.
      if (_fading.mode == MageAppFadingMode.In || _fading.mode == MageAppFadingMode.Out) _isDone = true;
    }
    else _guiTexture.color = Color.Lerp(_colorFadeStart, _colorFadeEnd, (now - _startTime) / _duration);

    if (_isDone) {
      _guiTexture.enabled = false;
      _isDone = false;
    }
  }
}
