/*
 * Pauses the AudioSource on this object whenever the active scene's build index differs from
 * foneAudioLevel. On return to that scene it resumes playback only if the source was playing when
 * it was paused. Update polls the scene every frame, and _statePause makes the pause and the
 * record of the playing state happen once per departure.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Класс, переключающий фоновую мелодию в зависимотсти от уровня сцены
/// </summary>
public class RestartFonAudio : MonoBehaviour
{
    /// <summary>
	/// Level index on which audio should play
	/// </summary>
	public int foneAudioLevel = 1;	// audio should play at second level

	// Get main audioSource
	private AudioSource _audio;
	private bool _statePause, _statePrevPlaying;
	private Scene _activeScene;

    /// <summary>
    /// базовый метод
    /// </summary>
    void Awake()
    {
		_audio = GetComponent<AudioSource>();
		_statePause = false;
		_statePrevPlaying = false;
	}

    void Update()
    {    
    	if (_audio == null)
		{
			_audio = GetComponent<AudioSource>();
		}
		else
		{
			// Calculate level
			_activeScene = SceneManager.GetActiveScene();

			if (_statePause == false && foneAudioLevel != _activeScene.buildIndex)
			{
				_statePause = true;
				// Read before Pause, because isPlaying reports false once the source is paused.
				_statePrevPlaying = _audio.isPlaying;
				_audio.Pause();
			}
			else if (_statePause == true && foneAudioLevel == _activeScene.buildIndex)
			{
				_statePause = false;
				if (_statePrevPlaying == true) _audio.Play();
			}
		}
    }
}
