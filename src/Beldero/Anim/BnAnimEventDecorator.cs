/*
 * Receives animation events on an object with an Animation and rebroadcasts them through
 * Messenger. ReplaceTexture first resolves a descendant by name, while TransparentEffect forwards
 * the whole event.
 */
using UnityEngine;

namespace Beldero.Anim
{
	/// <summary>
	/// 動畫AnimationEvent功能輔助
	/// </summary>
	[AddComponentMenu ("Beldero/AnimEventDecorator")]
	public class BnAnimEventDecorator : MonoBehaviour
	{
		public bool isTrace = false;

		private Animation _anim;

		private void Awake ()
		{
			this._anim = GetComponent<Animation> ();
		}

		/// <summary>
		/// Depth-first search by name that starts with obj itself and returns the first match, or
		/// null.
		/// </summary>
		private GameObject FindObject (string nameObj, GameObject obj)
		{
			if (nameObj == obj.name)
				return obj;
			
			foreach (Transform _child in obj.transform) {
				if (_child != null) {
					var _go = FindObject (nameObj, _child.gameObject);
					if (_go != null)
						return _go;
				}
			}

			return null;
		}

		private void ReplaceTexture (AnimationEvent animEvent)
		{
			// Searches from the Animation's own object, and when no descendant matches, nothing is
			// broadcast.
			var _go = FindObject (animEvent.stringParameter, this._anim.transform.gameObject);
			if (_go)
				Messenger.Broadcast<int, GameObject> ("AE_ReplaceTexture", animEvent.intParameter, _go);
		}

		private void TransparentEffect (AnimationEvent animEvent)
		{
			if (this.isTrace)
				Debug.Log (MgUnityExtension.AddTime ("AE_TransparentEffect: object: " + animEvent.stringParameter + " alpha: " + animEvent.floatParameter + " framecount: " + animEvent.intParameter));
			
			Messenger.Broadcast<AnimationEvent> ("AE_TransparentEffect", animEvent);
		}
	}
}
