/*
 * Responds to "out_" progress events passed on by the base listener. It picks a foneAnim entry by
 * the event's direction flag and, if no source is set yet, finds an Animation holding a clip of
 * that name. It then plays the clip at the entry's speed, plays its sound, and disables or
 * destroys itself. The three flag properties keep autoDisable and autoDestroy from both being
 * true, and keep both false while fsmAutoEnable is set.
 */
using UnityEngine;
using System;
using FullInspector;
using System.Collections.Generic;

using FullSerializer;

public class PipeSystemAnimListener : PipeSystemFlowListener
{

	bool _autoDestroy = false;
	bool _fsmAutoEnable = false;
	bool _autoDisable = true;

	[InspectorMargin(12)]
	[InspectorOrder(5)]
	public bool autoDisable
	{
		get { return _autoDisable; }
		// With fsmAutoEnable set, any change clears both flags. Otherwise, setting true also
		// clears autoDestroy.
		set {
			if(_autoDisable != value)
			{
				if (!_fsmAutoEnable)
				{
					_autoDisable = value;
					
					if(_autoDisable)
						_autoDestroy = false;
				}
				else
				{
					// if we want to FSM autoEnable - it will reenable this control back
					// so manual disabling is results in destroing possibility
					// (we can't allow autoDestroy=false , so autoKill is must)
					
					_autoDestroy = false;
					_autoDisable = false;
				}
			}
		}
	}

	[InspectorOrder( 5.1 ) ]
	public bool autoDestroy
	{
		get { return _autoDestroy; }
		// Mirrors autoDisable: setting true clears autoDisable, and with fsmAutoEnable set both
		// flags end false.
		set {
			if(!_fsmAutoEnable)
			{
				if(_autoDestroy != value)
				{
					_autoDestroy = value;
					
					if(_autoDestroy)
						_autoDisable = false;
				}
			}
			else
			{
				_autoDestroy = false;
				_autoDisable = false;
			}
		}
	}

	[InspectorMargin(8)]
	[InspectorOrder( 5.2 ) ]
	public bool fsmAutoEnable
	{
		get { return _fsmAutoEnable; }
		// Turning this on clears both autoDestroy and autoDisable.
		set {
			if(_fsmAutoEnable != value)
			{
				_fsmAutoEnable = value;
				
				if(_fsmAutoEnable)
				{
					_autoDestroy = false;
					_autoDisable = false;
				}
			}
		}
	}

	[InspectorOrder(1)]
	public bool foneAnimFuzzyLogic = true;

	[InspectorDivider]
	[InspectorMargin(16)]
	[InspectorComment(CommentType.Info, "Фоновая анимация, запускаемая в зависимости от состояния потока")]
	[InspectorOrder(2)]
	public Dictionary<FlowDirection, AnimClipItemData> foneAnim = new Dictionary<FlowDirection, AnimClipItemData>();

	void Start()
	{
	}

	protected override void DoOutProgressEvent(PipeSystem.ProgressEvent evt)
	{
		// isOn maps to Forward, otherwise isOff maps to Backward, and otherwise None. When
		// foneAnimFuzzyLogic is set and the exact key is missing, the None entry is used. Example:
		// an isOff event with only a None entry plays that entry.
		FlowDirection evt_direction = FlowDirection.None;
		if (evt.isOn)
			evt_direction = FlowDirection.Forward;
		else if (evt.isOff)
			evt_direction = FlowDirection.Backward;

		AnimClipItemData evt_data = null;

		if (foneAnim.ContainsKey(evt_direction))
			evt_data = foneAnim[evt_direction];
		else if (foneAnimFuzzyLogic && foneAnim.ContainsKey(FlowDirection.None))
			evt_data = foneAnim[FlowDirection.None];

		if(evt_data != null)
		{
			if(evt_data.animSource == null)
			{
				// search animation object by animClip

				var animObjects = GameObject.FindObjectsOfType( typeof(Animation) ) as Animation[];
				if(animObjects != null)
				{
					foreach(var animObj in animObjects)
					{
						foreach(AnimationState state in animObj)
						{
							if(evt_data.animSource != null)
								break;

							if(evt_data.animClip != null && evt_data.animClip.name == state.clip.name)
								evt_data.animSource = animObj.gameObject;
						}

						if(evt_data.animSource != null)
							break;
					}
				}
			}

			// Play Animation Clip
			if(evt_data.animSource != null)
			{
				evt_data.animSource.GetComponent<Animation>()[evt_data.animClip.name].speed = evt_data.speed;
				evt_data.animSource.GetComponent<Animation>().Play(evt_data.animClip.name);
			}

			// Play Sound
			if (evt_data.audioClip != null)
				MgAudioHelper.Play (evt_data.audioClip, volume: evt_data.volume, loop: (evt_data.animClip.wrapMode == WrapMode.Loop),
				                    speed: evt_data.speed, autoDestroy: (evt_data.animClip.wrapMode != WrapMode.Loop));
		}

		// autoDisable wins if set. Disabling runs OnDisable, which removes the Messenger listener
		// until the component is enabled again.
		if ( this._autoDisable == true )
			this.enabled = false;
		else if (this._autoDestroy == true)
			UnityEngine.Object.Destroy( this );
	}
}
