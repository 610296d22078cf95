/*
 * Base component that listens for PipeSystem's named progress events through Messenger while
 * enabled and routes each one by name. An event named exactly like this GameObject calls
 * DoDirectlyProgressEvent. A name starting with "out_" calls DoOutProgressEvent, except that with
 * isDirectlyListner set it does so only when the rest of the name equals this GameObject's name.
 * Subclasses override these two hooks.
 */
using UnityEngine;
using System;
using FullInspector;
using System.Collections.Generic;

public class PipeSystemFlowListener : BaseBehavior
{
	/// <summary>
	/// PipeSystemAnimListener uses these values as keys into its animation table.
	/// </summary>
	[Serializable]
	public enum FlowDirection {
		None,
		Backward,
		Forward
	};

	[Serializable]
	public class FSMGameObjectBridge
	{
		[InspectorMargin(12)]
		public GameObject fsmOwner;
		
		public string fsmName = "FSM";
	}

	[InspectorDivider]
	[InspectorComment(CommentType.Info, " Дополнительный список Объектов с именами FSM для рассылки события")]
	[InspectorOrder(21)]
	public List<FSMGameObjectBridge> fsmSubscribers;

	[InspectorComment(CommentType.None, " Монопольный режим для событий 'directly','out_','gl_fsm_'")]
	[InspectorMargin(12)]
	[InspectorOrder(10)]
	public bool isDirectlyListner = false;

	[InspectorComment(CommentType.None, " Префикс для имен событий в системе PlayMaker")]
	[InspectorMargin(16)]
	[InspectorOrder(22.1)]
	public string prefixFsmEvent = "PSF_";

	[InspectorComment(CommentType.None, " Префикс для имен глобальных событий в системе PlayMaker")]
	[InspectorMargin(16)]
	[InspectorOrder(22)]
	public string prefixGlobalFsmEvent = "GL_PSF_";
	
	protected virtual void DoDirectlyProgressEvent()
	{
	}

	protected virtual void DoOutProgressEvent(PipeSystem.ProgressEvent evt)
	{
	}

	/// <summary>
	/// PipeSystem broadcasts only named events, so name is set here. Example for an object named
	/// "Valve": "Valve" is direct, and "out_Valve" reaches DoOutProgressEvent in both modes.
	/// "out_Pump" reaches it only when isDirectlyListner is false.
	/// </summary>
	void OnProgressEvent (PipeSystem.ProgressEvent evt)
	{
		if (evt.name == this.name) {
			// requested string-name == object's name
			
			if(UnityEngine.Debug.isDebugBuild)
				UnityEngine.Debug.Log("PipeSystemFlowListner:OnProgressEvent: direct object");
			
			DoDirectlyProgressEvent();
		} else {
			if (evt.name.StartsWith ("out_")) {
				
				if(UnityEngine.Debug.isDebugBuild)
					UnityEngine.Debug.Log("PipeSystemFlowListner:OnProgressEvent:  other system event");
				
				// Strips the four-character "out_" prefix.
				var evt_name = evt.name.Substring (4);
				
				if (isDirectlyListner) {
					
					if (this.name == evt_name) {
						DoOutProgressEvent(evt);
					}
					
					return;
				}

				DoOutProgressEvent(evt);

				return;
			}
			
			if (isDirectlyListner)
				return;
		}
	}

	protected void SendEventToSubscribers(string fsmEvent)
	{
	}


	protected override void Awake ()
	{
		base.Awake();
	}

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable and OnDestroy means events arrive only while
	/// the component is enabled.
	/// </summary>
	protected virtual void OnEnable ()
	{
		Messenger.AddListener<PipeSystem.ProgressEvent>( PipeSystem.progressEventType, OnProgressEvent);
	}

	protected virtual void OnDisable ()
	{
		// RemoveListener is called only when the key is present in Messenger.eventTable.
		if(Messenger.eventTable.ContainsKey( PipeSystem.progressEventType ))
			Messenger.RemoveListener<PipeSystem.ProgressEvent>( PipeSystem.progressEventType, OnProgressEvent);
	}

	protected virtual void OnDestroy()
	{
		if(Messenger.eventTable.ContainsKey( PipeSystem.progressEventType ))
			Messenger.RemoveListener<PipeSystem.ProgressEvent>( PipeSystem.progressEventType, OnProgressEvent);
	}
}
