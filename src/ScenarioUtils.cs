/*
 * Thin scenario-facing wrappers around the Beldero audio and animation utilities. Two global
 * settings, animation speed and voice fade time, are stored as scenario float variables, and
 * PlayWithSound scales requested speeds by the global animation speed before starting playback.
 */
using Beldero.Utils;
using UnityEngine;

public static class ScenarioUtils
{
    /// <summary>
    /// Global multiplier kept in the scenario variable "[animspeed]". It reads as 1.0 when unset.
    /// </summary>
    public static float AnimSpeed
    {
        get => ScenarioPlayer.GetFloatVar("[animspeed]", 1.0f, false);
        set => ScenarioPlayer.SetFloatVar("[animspeed]", value, false);
    }
    /// <summary>
    /// Kept in "[voicefadetime]" and reads as 0.25 when unset.
    /// </summary>
    public static float VoiceFadeTime
    {
        get => ScenarioPlayer.GetFloatVar("[voicefadetime]", 0.25f, false);
        set => ScenarioPlayer.SetFloatVar("[voicefadetime]", value, false);
    }

    public static Beldero.Utils.AudioController.Sound PlaySound(string audio_path, float volume = 1.0f,
        float speed = 1.0f, bool speed_is_time = false, bool loop = false, float? time_start = null,
        string group_name = null)
    {
        return Beldero.Utils.Audio.PlaySound(audio_path, volume, speed, speed_is_time, loop, time_start, group_name);
    }

    public static Beldero.Utils.AudioController.Sound PlaySound(AudioClip audio_clip, float volume = 1.0f,
        float speed = 1.0f, bool speed_is_time = false, bool loop = false, float? time_start = null,
        string group_name = null)
    {
        return Beldero.Utils.Audio.PlaySound(audio_clip, volume, speed, speed_is_time, loop, time_start, group_name);
    }

    public static Beldero.Utils.AnimBasic PlayWithSound(GameObject obj, string anim_name,
        float anim_speed = 1.0f, bool speed_is_time = false,
        WrapMode wrap_mode = WrapMode.Default,
        float sound_volume = 1.0f,
        bool unhide = false, float? time_start = null)
    {
        // The global multiplier applies only when speed_is_time is false. For example, anim_speed
        // 2 with AnimSpeed 1.5 plays at 3, while a value given with speed_is_time set passes
        // through unscaled.
        if (!speed_is_time)
            anim_speed *= AnimSpeed;

        var anim = Beldero.Utils.Anim.PlayWithSound(obj, anim_name, anim_speed, speed_is_time,
            wrap_mode, sound_volume, time_start,
            true);
        // When playback could not start, null is returned and the object's components are left
        // untouched.
        if (anim == null)
            return null;

        if (unhide)
            Beldero.Utils.ObjectUtils.EnableAllComponents(obj, true, false, true, true);

        return anim;
    }
}
