/*
 * Adapts the legacy Animation component to AnimBasic, delegating nearly every member to one
 * AnimationState. The constructor takes the given name, or otherwise the first state that is
 * playing. When the component lacks that state, it loads a clip from the "Animation/" or
 * "Animations/" Resources folder and adds it. If no state results, the stored name is cleared.
 */
using UnityEngine;
using System;
using Object=UnityEngine.Object;
using MageGenerated;
using mage;

namespace Beldero.Utils {
public class AnimOld : AnimBasic {
	public Animation		animation;
	public AnimationState	state;

	public AnimOld(Animation animation, string anim_name) {
		anim_was_specified = !string.IsNullOrEmpty(anim_name);
		// With no playing state the name stays empty, so state remains null.
		if (!anim_was_specified)
			foreach (AnimationState o in animation)
				if (animation.IsPlaying(o.name)) {
					anim_name = o.name;
					break;
				}
		this.anim_name = anim_name;
		this.animation = animation;
		if (!string.IsNullOrEmpty(anim_name)) {
			state = animation[anim_name];
			if (state == null) {
				AnimationClip clip = Resources.Load<AnimationClip>("Animation/"+anim_name);
				if (!clip)
					clip = Resources.Load<AnimationClip>("Animations/"+anim_name);
				if (clip) {
					animation.AddClip(clip, anim_name);
					state = animation[anim_name];
				}
			}
			if (state == null)
				this.anim_name = string.Empty;
		}
	}
	public override float			length				{ get { return state.length; } }
	public override float			speed				{ get { return state.speed; } set { state.speed = value; } }
	public override float			normalizedSpeed		{ get { return state.normalizedSpeed; } set { state.normalizedSpeed = value; } }
	public override float			time				{ get { return state.time; } set { state.time = value; }}
	public override float			normalizedTime		{ get { return state.normalizedTime; } set { state.normalizedTime = value; } }
	public override WrapMode		wrapMode			{ get { return state.wrapMode; } 
														// Preserves the playback time across the wrap mode
														// change.
														set { float t = WrapAnimTime(); state.wrapMode = value; time = t; } }
	public override AnimationClip	clip				{ get { return state.clip; } }
	public override Transform		transform			{ get { return animation.transform; } }
	public override GameObject		gameObject			{ get { return animation.gameObject; } }
	public override bool			enabled				{ get { return animation.enabled; } set { animation.enabled = value; } }
	public override bool			isPlaying			{ get { return animation.isPlaying; } }

	public override void	Play(float anim_speed, bool speed_is_time) {
		// E.g. an inverted duration of 0.5 on a 3-second clip gives speed 1.5, finishing in 2
		// seconds.
		if (speed_is_time)
			anim_speed *= length;
		speed = anim_speed;
		if (anim_speed < 0)
			time = length;
		// Speed and start time are set on the state before playing, and StopAll halts other
		// animations on the component.
		animation.Play(anim_name, PlayMode.StopAll);
	}
	public override void	Stop()							{ animation.Stop(anim_name); }
	/// <summary>
	/// Evaluates the current state's pose right away.
	/// </summary>
	public override void	Update() 						{ animation.Sample(); }
}
}
