/*
 * Drives an animation on a GameObject through an AnimBasic wrapper, either seeking it to a given
 * time or starting playback along with a sound of the same name. The sound receives a duration
 * derived from the animation's length and speed. The PlayWithSound overload without an out
 * parameter forwards to the one that also returns the started sound.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Beldero.Utils {
public static class Anim {
	public static void	SetAnimTime(GameObject obj, string anim_name, float time, bool is_normalized=true) {
		AnimBasic anim = AnimBasic.Create(obj, anim_name);
		if (anim == null)
			return;
		if (is_normalized)
			anim.normalizedTime = time;
		else
			anim.time = time;
		// Applies the new time immediately instead of waiting for regular playback to pick it up.
		anim.Update();
	}
	// DURATION
	//	anim_speed < 0 => plays from end to start, i.e. starts with anim.time=anim.length
	//	speed_is_time = True => anim. duration = anim_speed; speed = 1/anim_speed; 

	public static AnimBasic		PlayWithSound(
			this GameObject obj, string anim_name, float anim_speed=1f, bool speed_is_time=false, WrapMode wrap_mode=WrapMode.Default, 
			float sound_volume=1f, float? time_start=null, bool align_sound=true)
	{
		AudioController.Sound sound;
		return PlayWithSound(out sound, obj, anim_name, anim_speed, speed_is_time, wrap_mode, sound_volume, time_start, align_sound);
	}

	public static AnimBasic		PlayWithSound(
			out AudioController.Sound sound, GameObject obj, string anim_name, float anim_speed=1f, bool speed_is_time=false, WrapMode wrap_mode=WrapMode.Default, 
			float sound_volume=1f, float? time_start=null, bool align_sound=true)
	{
		sound = null;
		AnimBasic anim = AnimBasic.Create(obj, anim_name);
		if (anim == null)
			return null;
		anim.enabled = true;
		anim.wrapMode = wrap_mode;
		if (speed_is_time)
			anim_speed = 1f / anim_speed;
		anim.Play(anim_speed, speed_is_time);
		if (time_start != null)
			anim.time = time_start.Value;
		// TIME = length/speed
		float duration = 1f;
		// Without alignment the sound gets a duration of 1. Otherwise, length 3 and speed 1.5 give
		// 2 seconds, and an inverted duration of 0.5 flips back to 2.
		if (align_sound)
			duration = !speed_is_time ? anim.length / anim_speed : 1f / anim_speed;
		sound = Audio.PlaySound(anim_name, sound_volume, duration, align_sound, wrap_mode==WrapMode.Loop);
		return anim;
	}
}
}
