/*
 * Serializable fade and backdrop settings. ShallowCopy lets callers keep their own copy, so later
 * edits don't reach settings shared elsewhere.
 */
using UnityEngine;

namespace Mage.Effects {
  [System.Serializable]
  public class FadingParams {
    public float duration = 0.5f;
    public MageAppFadingMode mode = MageAppFadingMode.OutContinued;
    public Color color = Color.white;
    public bool isAutoSetUIViewMode = true;

    public FadingParams ShallowCopy() => (FadingParams) MemberwiseClone();

    /// <summary>
    /// Restores duration, mode and the UI-flag default, leaving color unchanged.
    /// </summary>
    public void SetDefaultValues() {
      duration = 0.5f;
      mode = MageAppFadingMode.OutContinued;
      isAutoSetUIViewMode = true;
    }
  }

  [System.Serializable]
  public class BackScreenParams {
    public Color color = new Color(0f, 0f, 0f, 0.67f);
    public BackScreenParams ShallowCopy() => (BackScreenParams) MemberwiseClone();

    public void SetDefaultValues() {
      color = new Color(0f, 0f, 0f, 0.67f);
    }
  }
}
