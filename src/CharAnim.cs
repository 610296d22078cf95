/*
 * Caltavel_Button passes its index to Caltavel_Buttons_Anim. That class sends a "DancePopularity"
 * event keyed by the clicked character's name, has _persInfo play the chosen dance, and changes
 * which button looks active. If another button was active, its animation speed is changed and
 * every button collider is switched off. Update then waits until the new button's animation is
 * playing, stops the old one, shows its NB child, hides its AB child and switches the colliders
 * back on.
 */
using System.Collections.Generic;
using UnityEngine;

public class Caltavel_Button : MonoBehaviour
{
	public Caltavel_Buttons_Anim control;
	
	public int n;
	
	void OnMouseUpAsButton()
	{
		control.ClickButton(n, gameObject.name);
	}
}

public class Caltavel_Buttons_Anim : MonoBehaviour
{
	public Caltavel_Info _persInfo; 
	
	public Animation[] _buttons;

	public Animation radio;
	
	public int _lastIndex = -1;
	
	public Caltavel_Info.AnimInfo _animInfo;
	
	public Caltavel_Info.AnimInfo _animInfoRadio;
	
	public float _animSpeed;

	public float _animInitTime; 
	
	private int _prevIndex = -1;
	
	private bool _goPassive;
	
	private CircleCollider2D[] _butCollider;
	
	public void ClickButton(int index, string nameClickButton)
	{
		if(!DanceHandHelper.Instance.userTouchButton)
			DanceHandHelper.Instance.userTouchButton = true;
		
		// Clicks made while a switch is still under way are ignored completely, with no event and
		// no dance.
		if(!_goPassive)
		{
			string evtname = "DancePopularity";

			Dictionary<string, object> evtparam = new Dictionary<string, object>();
			evtparam.Add(GameController.Instance._clickedPlate.CharacterOriginal.name, nameClickButton);
			
			UnityEngine.Analytics.Analytics.CustomEvent(evtname, evtparam);
				
			// The first click has no previous button, so it skips the switch phase and leaves the
			// colliders on.
			if(_lastIndex != -1 && _lastIndex != index)
			{
				foreach(var t in _butCollider)
					t.enabled = false;		
				
				Animation anim = _buttons[_lastIndex];
				anim[_animInfo.animName].speed = _animSpeed;
				
				_prevIndex = _lastIndex;
				_goPassive = true; 
			}
			
			_lastIndex = index;
			
			_persInfo.PlayAnim(index);
			
			// After 0.05 seconds the new button's NB child is shrunk to 0.8. Update later restores
			// scale 1 once that button becomes the previous one.
			StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.05f, delegate
			{	
				_buttons[_lastIndex].gameObject.FindChild("NB").transform.localScale = new Vector3(0.8f, 0.8f, 1f);
			}));
		}
	}
	
	private void Start()
	{
		// Collider i belongs to button i. A switch uses this array, so Start must have run before
		// it.
		_butCollider = new CircleCollider2D[_buttons.Length];
		
		for(int i = 0; i < _buttons.Length; i ++)
			_butCollider[i] = _buttons[i].gameObject.GetComponentInChildren<CircleCollider2D>();
	}
	
    private void Update()
    {
		// _prevIndex stays set after the first switch, so _goPassive is what stops this block from
		// running on every frame.
		if(_prevIndex >= 0)
			if(_buttons[_lastIndex].isPlaying && _goPassive)
			{
				_buttons[_prevIndex].Stop();
				_buttons[_prevIndex].gameObject.FindChild("NB").SetActive(true);
				_buttons[_prevIndex].gameObject.FindChild("NB").transform.localScale = Vector3.one;
				_buttons[_prevIndex].gameObject.FindChild("AB").SetActive(false);
				
				_goPassive = false;	
				
				foreach(var t in _butCollider)
					t.enabled = true;					
			}
    }
}
