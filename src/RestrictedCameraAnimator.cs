/*
 * Animates an orthographic camera's size and local position toward a target over a given time, and
 * can later animate back to the values held when the forward run began. RunForward saves the
 * current state and clamps the target size, RunReverse targets that saved state, and both call Run
 * to record the starting point. Update then advances a normalized timer each frame until it
 * reaches one.
 */
using UnityEngine;

public class RestrictedCameraAnimator : MonoBehaviour
{
    private Camera _cameraContainer;
    private Transform _thisTransformContainer;
    private bool _isRunning;
    private float _timer;
    private float _duration;
    private float _savedSize;
    private float _startSize;
    private float _targetSize;
    private Vector3 _savedLPos;
    private Vector3 _startLPos;
    private Vector3 _targetLPos;

    public bool IsRunning => _isRunning;

    private Camera _Camera
    {
        get
        {
            if (_cameraContainer == null)
            {
                _cameraContainer = GetComponent<Camera>();
            }
            return _cameraContainer;
        }
    }

    private Transform _ThisTransform
    {
        get
        {
            if (_thisTransformContainer == null)
            {
                _thisTransformContainer = transform;
            }
            return _thisTransformContainer;
        }
    }

    public void RunForward(Vector3 newLocalPosition, float newSize, float screenWidthLimit = 1000f, float time = 1f)
    {
        _savedSize = _Camera.orthographicSize;
        _savedLPos = _ThisTransform.localPosition;
        _targetLPos = newLocalPosition;
        // Caps the size so the visible width (2 × size × aspect) stays within screenWidthLimit;
        // for example, a limit of 1000 at aspect 2 allows at most 250.
        _targetSize = Mathf.Min(newSize, 0.5f * screenWidthLimit / _Camera.aspect);
        _duration = time;
        Run();
    }

    public void RunReverse(float time = 1f)
    {
        // Without an earlier RunForward, these saved fields still hold zero.
        _targetLPos = _savedLPos;
        _targetSize = _savedSize;
        _duration = time;
        Run();
    }

    private void Run()
    {
        // Starting from the current values lets a new run begin smoothly from where an interrupted
        // run left off.
        _startSize = _Camera.orthographicSize;
        _startLPos = _ThisTransform.localPosition;
        _timer = 0f;
        _isRunning = true;
    }

    private void Update()
    {
        if (!_isRunning)
        {
            return;
        }

        _timer += Time.deltaTime / _duration;
        _Camera.orthographicSize = Mathf.Lerp(_startSize, _targetSize, _timer);
        // Lerp clamps a timer above one, so the last frame lands exactly on the target.
        _ThisTransform.localPosition = Vector3.Lerp(_startLPos, _targetLPos, _timer);
        if (_timer >= 1f)
        {
            _isRunning = false;
        }
    }
}
