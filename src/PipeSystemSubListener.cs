/*
 * Switches on a PipeSystem on the same object when this listener's output progress event fires,
 * then optionally disables or destroys the listener. The three flag properties keep autoDisable
 * and autoDestroy from both being true, and hold both false while fsmAutoEnable is set.
 */
using FullInspector;

public class PipeSystemSubListener : PipeSystemFlowListener {
  bool _autoDisable = true;
  bool _autoDestroy;
  bool _fsmAutoEnable;
  PipeSystem _subSystem;

  public bool autoDisable {
    get => _autoDisable;
    set {
      if (_autoDisable != value) {
        // While fsmAutoEnable is set, any attempt to change this forces both flags false.
        if (_fsmAutoEnable) {
          _autoDestroy = false;
          _autoDisable = false;
        }
        else {
          _autoDisable = value;
          if (_autoDisable) _autoDestroy = false;
        }
      }
    }
  }

  public bool autoDestroy {
    get => _autoDestroy;
    set {
      if (_fsmAutoEnable) {
        _autoDestroy = false;
        _autoDisable = false;
      }
      else if (_autoDestroy != value) {
        _autoDestroy = value;
        if (_autoDestroy) _autoDisable = false;
      }
    }
  }

  [InspectorMargin(8)]
  public bool fsmAutoEnable {
    get => _fsmAutoEnable;
    set {
      if (_fsmAutoEnable != value) {
        _fsmAutoEnable = value;
        if (_fsmAutoEnable) {
          _autoDestroy = false;
          _autoDisable = false;
        }
      }
    }
  }

  void Start() => _subSystem = GetComponent<PipeSystem>();

  /// <summary>
  /// Does nothing when Start found no PipeSystem on this object.
  /// </summary>
  protected override void DoOutProgressEvent(PipeSystem.ProgressEvent evt) {
    if (_subSystem != null) {
      _subSystem.enabled = true;
      if (_autoDisable) enabled = false;
      else if (_autoDestroy) Destroy(this);
    }
  }
}
