/*
 * Supports audio mixing in two parts. MageAudioMixer loads a mixer asset from Resources on first
 * use, indexes its groups by name, and reads or writes exposed float parameters, optionally
 * converting between linear volume and decibels. AudioMixerGroupSettings is a lazily created
 * ScriptableObject that maps audio clips to group names, rebuilt from its serialized lists
 * whenever it is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

using mage;

namespace Beldero.Utils {
public static class MageAudioMixer {
	private static string							resource_path = "AudioMixers/MageAudioMixer";
	private static Object							mixer_controller = null;
	private static AudioMixer						_mixer;
	public static AudioMixer						mixer { get { Init(); return _mixer; } }

	private static Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

	private static void Init() {
		// A failed load leaves mixer_controller null, so the next call tries again and _mixer
		// stays null meanwhile.
		if (mixer_controller != null)
			return;
		mixer_controller = Resources.Load(resource_path);
		if (!mixer_controller)
			return;
		_mixer = mixer_controller as AudioMixer;

		// An empty path matches every group. On a name clash the first group is kept and the rest
		// are logged.
		AudioMixerGroup[] _groups = _mixer.FindMatchingGroups(string.Empty);
		foreach (AudioMixerGroup audio_group in _groups)
			if (groups.ContainsKey(audio_group.name))
				Debug.LogError("Audio mixer groups must have unique names".AddTime());
			else
				groups.Add(audio_group.name, audio_group);
	}
	/// <summary>
	/// Returns null for unknown names or when no mixer was loaded.
	/// </summary>
	public static AudioMixerGroup	GetGroup(string name)					{ Init(); AudioMixerGroup output; return groups.TryGetValue(name, out output) ? output : null; }

	public static bool				ClearFloat(string name)					{ return mixer.ClearFloat(name); }

	public static bool				GetFloat(string name, out float value, bool convert_dB=false) {
		bool result = mixer.GetFloat(name, out value);
		// E.g. -6 dB becomes about 0.501.
		if (convert_dB)
			value = dB_to_lin(value);
		return result;
	}
	public static bool				SetFloat(string name, float value, bool convert_dB=false) {
		if (convert_dB)
			value = lin_to_dB(value);															// sets exposed float property
		return mixer.SetFloat(name, value);
	}

	// dB = 20*Log10(VOLUME-LINEAR)
	// VOLUME-LINEAR = 10.0^(dB/20)
	private static float	lin_to_dB(float v)	{ return v>0 ? 20*Mathf.Log10(v) : -144f; }
	/// <summary>
	/// 0 dB maps to 1.
	/// </summary>
	private static float	dB_to_lin(float v)	{ return Mathf.Pow(10f, v/20); }
} //   static class MageAudioMixer
} // namespace Beldero.Utils


namespace Beldero.Utils {
// external AudioMixer, AudioMixerGroup settings and mapping clip --> group
[CreateAssetMenu(menuName = "Mage/Sound settings/Audio Mixer Settings", fileName = "AudioMixerGroupSettings")]
public class AudioMixerGroupSettings : ScriptableObject {
	#region Singleton
	static AudioMixerGroupSettings _instance;
	public static AudioMixerGroupSettings instance {
		get {
			// Loads "AudioMixers/AudioMixerGroupSettings" from Resources, or creates an empty
			// instance, and caches whichever results.
			if (_instance == null)
				_instance = MgUnityHelper.CreateFromResources<AudioMixerGroupSettings>("AudioMixers/", "AudioMixerGroupSettings");
			return _instance;
		}
	}
	#endregion
	#region Fields
	[System.Serializable]
	public struct LabeledAudioClipGroup {
		public	string		groupName;
		public	AudioClip[]	clips;
	}
	[HideInInspector]
	[SerializeField]
	private LabeledAudioClipGroup[] audioGroups;
	[System.NonSerialized]
	private	Dictionary<AudioClip, string> _clipsToGroupName = new Dictionary<AudioClip, string>();

	#endregion
	#region Methods
	public string GetAudioMixerGroupName(AudioClip audioClip) {
		string audioGroupName;
		// Finds clips only after InitMapData has filled the map; unknown clips yield null.
		return _clipsToGroupName.TryGetValue(audioClip, out audioGroupName) ? audioGroupName : null;
	}

	private void InitMapData() {
		// Unity editor hasn't been able to deserialize our map data yet
		if (audioGroups == null)
			return;

		// Clearing first keeps repeated enables from mixing stale entries into the rebuilt map.
		_clipsToGroupName.Clear();
		int nGroups = audioGroups.Length;
		for (int i = 0; i < nGroups; ++i) {
			string groupName			 = audioGroups[i].groupName;
			AudioClip[] clips			 = audioGroups[i].clips;
			if (clips == null) continue;

			int nClips					 = clips.Length;
			for (int j = 0; j < nClips; ++j) {
				// Null clips are skipped, and a clip listed in several groups keeps the first
				// group's name.
				if 		(clips[j] == null) 						continue;
				else if (_clipsToGroupName.ContainsKey(clips[j]))	continue;
				else												_clipsToGroupName.Add(clips[j], groupName);
			}
		}
	}
	private void OnEnable() {
		// Rebuilds the non-serialized map once serialized data is available.
		InitMapData();
	}
	#endregion
}
}
