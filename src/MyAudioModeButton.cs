/*
 * Starts the background music once per run. It loads a prefab from Resources, and only if no
 * object with the _fvtAuto_ name exists does it create one. That object survives scene loads and
 * plays the music, and its start time is recorded for DanceOnMainScreen to read.
 */
using Beldero.Utils;
using FullInspector;
using System;
using UnityEngine;

public class MyAudioModeButton : MonoBehaviourSingleton<MyAudioModeButton> {
	
    [InspectorCategory("Action")]
    public string uriAudioObject;
    static private AudioSource _audio = null;
     Renderer _widgetRenderer;

    static bool isFirstRun = true;

    public float timeOfStart;

    static DateTime _startTime = DateTime.Now;

    [InspectorComment("Время в сек. через которое запускается музыка при первом старте сцены")]
    [InspectorCategory("Action")] public float delayStartAudio = 0.5f;

	[InspectorCategory("Action")] public float pauseTimeWait = 15.0f;
	
	private int _mode = 1;
	

    void Start()
    {
        GameObject client = Resources.Load(uriAudioObject) as GameObject;
        string uri_audio_object = "_fvtAuto_" + client.name;
        // Finding the existing object by name keeps a reloaded scene from starting a second copy
        // of the music.
        if (!GameObject.Find(uri_audio_object))
        {
            client = GameObject.Instantiate(client);
            client.name = uri_audio_object;
            GameObject.DontDestroyOnLoad(client);
            _audio = client.GetComponent<AudioSource>();
            _audio.Play();

            Caltavel_StartScrn.Instance.InitSound();

            timeOfStart = Time.time;
        }
    }
}
