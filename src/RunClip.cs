/*
 * On each tap it plays animClip on playGameObject, alternating between the default call and a
 * speed of -1. Taps are ignored while the clip runs, and closeUIView's CloseUIView stays disabled
 * until a tap arrives after the clip ends.
 */
using UnityEngine;
using Beldero.Utils;

public class RunClip : MonoBehaviour 
{
	//Animation clip
	public AnimationClip animClip;
	//Animation object
	public GameObject    playGameObject;
	public GameObject    closeUIView;
	private bool         _isTap;
	AnimBasic            _basic;

	void Awake ()
	{
		// Without a clip no handle is made, and DoTap returns early so it never reads the null
		// handle.
		if(animClip)
			_basic = AnimBasic.Create (playGameObject, animClip.name);							
	}
	
	private void DoTap()
	{
		if(!animClip)
			return;

		if(_basic.isPlaying)
		{
			if(closeUIView != null)
				closeUIView.GetComponent<CloseUIView>().enabled = false;			
			return;
		}

		if(closeUIView != null)
			closeUIView.GetComponent<CloseUIView>().enabled = true;

		if(!_isTap)
		{ 
			_basic = Anim.PlayWithSound(playGameObject, animClip.name);
			_isTap = true;			
		}
		else
		{
			_basic = Anim.PlayWithSound(playGameObject, animClip.name, -1);					
			_isTap = false;
		}
	}

	void OnMouseDownMT()
	{
		DoTap ();
	}
}
