/*
 * Plays UI clicks and one-off clips through Unity AudioSources. Click sounds share one cached
 * source, found or created on first use, so the scene-persistent object is set up only once. Play
 * attaches a source to a given object, or to a new child of the main camera, and can schedule that
 * object's destruction after the clip ends.
 */
using UnityEngine;

public static class MgAudioHelper {
  const string defAudioObjectName = "_auto_AudioClick";
  static AudioSource _audioSourceClick;

  /// <summary>
  /// Looks the click object up by name first, so the clip is loaded from Resources and the source
  /// configured only when the object has to be created; an existing object is reused as is.
  /// </summary>
  static bool _InitAudioClick(string audioObjectName = defAudioObjectName, string audioClip = "") {
    if (string.IsNullOrEmpty(audioClip)) audioClip = AppSettings.instance.ui.uriClick;

    GameObject obj = GameObject.Find(audioObjectName);
    if (obj == null) {
      obj = new GameObject(audioObjectName, typeof(AudioSource));
      GameObject.DontDestroyOnLoad(obj);
      _audioSourceClick = obj.GetComponent<AudioSource>();
      _audioSourceClick.playOnAwake = false;
      _audioSourceClick.rolloffMode = AudioRolloffMode.Custom;
      _audioSourceClick.maxDistance = 1000000f;
      _audioSourceClick.clip = Resources.Load<AudioClip>(audioClip);
    } else _audioSourceClick = obj.GetComponent<AudioSource>();
    return _audioSourceClick != null;
  }

  public static bool InitAudioClick(GameObject audioObject) {
    // A given object's AudioSource is used directly and the named default object is never touched.
    if (audioObject) _audioSourceClick = audioObject.GetComponent<AudioSource>();
    else _InitAudioClick();
    return _audioSourceClick != null;
  }

  /// <summary>
  /// The next Click then looks up or creates the click source again.
  /// </summary>
  public static void ResetAudioClick() => _audioSourceClick = null;

  public static void Click(float volume = 1f, GameObject audioObject = null) {
    bool isOk = true;
    // Runs only while no source is cached, so a later call's audioObject is ignored until
    // ResetAudioClick is called.
    if (!_audioSourceClick) isOk = InitAudioClick(audioObject);
    if (isOk) {
      _audioSourceClick.volume = volume;
      _audioSourceClick.Play();
    }
  }

  public static AudioSource Play(AudioClip clip, float volume = 1f, bool loop = false, float speed = 1f,
    bool autoDestroy = true, GameObject audioObject = null, float maxDistance = 1000000f) {
    if (clip == null) return null;
    Camera cam;

    // With no object given, a new one is parented to the main camera at zero offset; without a
    // main camera nothing plays and null is returned.
    if (!audioObject) {
      cam = Camera.main;
      if (cam == null) return null;

      audioObject = new GameObject("_auto_audio_" + clip.name);
      audioObject.transform.parent = cam.transform;
      audioObject.transform.localPosition = Vector3.zero;
      audioObject.transform.localScale = Vector3.one;
      audioObject.transform.localRotation = Quaternion.identity;
    }

    AudioSource audioSource;
    audioSource = audioObject.GetComponent<AudioSource>();

    // A new source uses custom rolloff with a large max distance, and playOnAwake is turned off so
    // it sounds only on the Play call below.
    if (audioSource == null) {
      audioObject.AddComponent<AudioSource>();
      audioSource = audioObject.GetComponent<AudioSource>();
      audioSource.playOnAwake = false;
      audioSource.rolloffMode = AudioRolloffMode.Custom;
      audioSource.maxDistance = maxDistance;
    }

    audioSource.clip = clip;
    audioSource.volume = volume;

    // Playback time scales inversely with pitch, plus a small margin; a 2 s clip at speed 2 gives
    // 1.2 s, and the object is destroyed then even if looping or supplied by the caller.
    float time = clip.length / speed + 0.2f;
    audioSource.loop = loop;
    audioSource.pitch = speed;
    if (autoDestroy) GameObject.Destroy(audioObject, time);
    audioSource.Play();
    return audioSource;
  }
}
