/*
 * Adapts a Mecanim Animator to AnimBasic by addressing one state on layer 0 by name. The
 * constructor resolves the name, from the current clip when none is given, and hashes it. Asi and
 * Clip refresh the cached state info and clip, preferring the current entry and falling back to
 * the next one during a transition. Time values go through normalized time and the cached state
 * length. Wrap mode lives on the clip, or in a local field while no clip is known.
 */
using UnityEngine;
using System;
using Object=UnityEngine.Object;
using MageGenerated;
using mage;

namespace Beldero.Utils {
public class AnimNew : AnimBasic {
	public Animator			animator;
	public AnimatorStateInfo asi;
	private int				_hash;
	private AnimationClip	_clip;
	private WrapMode  		_wrap_mode;

	public AnimNew(Animator animator, string anim_name) {
		anim_was_specified = !string.IsNullOrEmpty(anim_name);
		if (!anim_was_specified) {
			AnimatorClipInfo[] acis = animator.GetCurrentAnimatorClipInfo(0);
			if (acis.Length != 0) {
				AnimationClip clip = acis[0].clip;
				if (clip != null)
					anim_name = clip.name;
			}
		}
		this.anim_name = anim_name;
		this.animator = animator;
		// The hash matches only a state placed directly under "Base Layer".
		_hash = Animator.StringToHash("Base Layer."+anim_name);
		Asi();
		Clip();
		if (_clip != null)
			_wrap_mode = _clip.wrapMode;
	}

	#region UNITY ANIMATOR

	private AnimatorStateInfo	asiC				{ get { return animator.GetCurrentAnimatorStateInfo(0); } }
	private AnimatorStateInfo	asiN				{ get { return animator.GetNextAnimatorStateInfo(0); } }
	private AnimatorStateInfo	Asi() {
							 	AnimatorStateInfo s_c = asiC; 
							 	// Falls back to the next state when the current one is not the
							 	// target, e.g. while transitioning into it.
							 	asi = s_c.fullPathHash != _hash ? asiN : s_c; 
							 	return asi; }

	private AnimationClip		GetClip(AnimatorClipInfo[] ai) { return ai.Length != 0 ? ai[0].clip : null; }
	private AnimationClip		clipC				{ get { return GetClip(animator.GetCurrentAnimatorClipInfo(0)); } }
	private AnimationClip		clipN				{ get { return GetClip(animator.GetNextAnimatorClipInfo(0)); } }
	private AnimationClip		Clip()				{ 
							 	AnimationClip c_c = clipC; 
							 	_clip = c_c != null && c_c.name==anim_name ? c_c : clipN; 
							 	return _clip; }
	#endregion

	public override float 		length				{ get { return asi.length; } }

	public override float		speed				{ get { return animator.speed; } set { animator.speed = value; } }
	/// <summary>
	/// With length 2 and animator speed 1, the normalized speed is 0.5.
	/// </summary>
	public override float		normalizedSpeed		{ get { return speed / length; } set { speed = value*length; } }

	/// <summary>
	/// The normalizedTime getter runs first and refreshes asi before length is read; normalized
	/// 0.25 with length 4 gives 1 second.
	/// </summary>
	public override float		time				{ get { return normalizedTime*length; } set { normalizedTime = value/length; } }
	public override float		normalizedTime		{ get { return Asi().normalizedTime;} 
														set { animator.Play(asi.fullPathHash, 0, value); } }

	public override WrapMode	wrapMode			{ get { return clip!=null ? clip.wrapMode : _wrap_mode;} 
														set { 
															if (clip==null) {
																_wrap_mode = value;
																return;
															}
															// Keeps the playback time across the wrap mode
															// change by capturing it before and writing it back
															// after.
															float t = WrapAnimTime();
															clip.wrapMode = value; 
															time = t;
														} }
	public override AnimationClip	clip			{ get { return _clip; } }

	public override Transform	transform			{ get { return animator.transform; } }
	public override GameObject	gameObject			{ get { return animator.gameObject; } }
	public override bool		enabled				{ get { return animator.enabled; } set { animator.enabled = value; } }
	
	/// <summary>
	/// True while the target state is active and has not reached its end in the playback direction:
	/// below 1 going forward, above 0 going backward.
	/// </summary>
	public override bool		isPlaying			{ get { Asi(); return asi.IsName(anim_name) && (speed >= 0 ? asi.normalizedTime < 1 : asi.normalizedTime > 0); } }

	public override void	Play(float anim_speed, bool speed_is_time) {
		try {
			// Restarting at 0 and evaluating once makes the state info and clip current before Asi
			// and Clip read them. On failure, speed is left untouched.
			animator.Play(anim_name, 0, 0);
			animator.Update(0);
		} catch {
			if (Debug.isDebugBuild)
				Debug.LogError("Animation state '"+anim_name+"' not found (object: '"+animator.name+"')");
			return;
		}
		Asi();
		Clip();
		// Reapplies the wrap mode remembered before the clip was found.
		wrapMode = _wrap_mode;

		if (speed_is_time)
			anim_speed *= length;
		speed = anim_speed;
		if (anim_speed < 0)
			time = length;
	}
	/// <summary>
	/// Freezes the animator rather than leaving the state.
	/// </summary>
	public override void	Stop()						{ animator.speed = 0; }
	public override void	Update() 					{ animator.Update(0); }
}
}
