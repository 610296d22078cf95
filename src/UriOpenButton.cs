/*
 * Opens a per-platform URI chosen in the inspector and falls back to defaultUri for platforms with
 * no entry.
 */
using UnityEngine;
using System.Collections.Generic;
using FullInspector;

[DisallowMultipleComponent]
public class UriOpenButton : BaseOpenUrlButton {

	[InspectorOrder(1f)]
	[InspectorCategory("Action")]
	[InspectorMargin(12)]
	public string defaultUri;

	[InspectorHidePrimary]
	[SerializeField]
	Dictionary<MageAppPlatform, string> _uri;
	[InspectorCategory("Action")]
	[InspectorOrder(2)]
	[ShowInInspector]
	public Dictionary<MageAppPlatform, string> uri {
		get {
			if(_uri == null) _uri = new Dictionary<MageAppPlatform, string>();
			// An empty map is replaced by one that holds defaultUri for iOS and Android, copied at
			// that moment. Later edits to defaultUri don't reach those entries.
			if(_uri.Count < 1) _uri = new Dictionary<MageAppPlatform, string>() {
				{ MageAppPlatform.ios, defaultUri },
				{ MageAppPlatform.android, defaultUri }
			};
			
			return _uri;
		}
		private set {
			_uri = value;
		}
	}

	public UriOpenButton() 
	{
	}

	public override string GetUri() 
	{
		return uri.SafeGet(MgUnityHelper.platform, defaultUri);
	}
}
