/*
 * Times one game section at a time and reports how long it lasted as a "GameTime" analytics event.
 * Passing a section name to DetectGamePoint starts the clock, and passing "stoppoint" sends the
 * elapsed seconds under that section's name and clears it. The first Awake sets the shared
 * Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnalyticTimeHolderDancing : MonoBehaviour {
	
	public static AnalyticTimeHolderDancing Instance;
	
	private float _startTime; 
	
	private float _stopTime;
	
	private string _curPoint;
	
	public void DetectGamePoint(string point)
	{
		if(point == "stoppoint")
			SavePointTime();
		else
		{
			_curPoint = point;
			// A name other than draw, dance or play still becomes the current point, but the start
			// time from the previous section is kept.
			switch(point)
			{
				case "draw":
					_startTime = Time.time;
					break;
				case "dance":
					_startTime = Time.time;
					break;
				case "play":
					_startTime = Time.time;
					break;
			}
		}
	}
	
	private void SavePointTime()
	{
		// A stoppoint with no open section, or a second stoppoint in a row, sends nothing.
		if (string.IsNullOrEmpty(_curPoint))
			return;
		// Starting at 10.0 and stopping at 25.5 reports 15.5 seconds.
		_stopTime = Time.time - _startTime;

		string evtname = "GameTime";

		Dictionary<string, object> evtparam = new Dictionary<string, object>();

		evtparam.Add(_curPoint, _stopTime);
		
		UnityEngine.Analytics.Analytics.CustomEvent(evtname, evtparam);
		
		_curPoint = null;
	}
	
	private void Awake () {
		if (!Instance)
			Instance = this;
	}

	
	private void Start () {
	}
	
	private void Update () {

	}
	
}
