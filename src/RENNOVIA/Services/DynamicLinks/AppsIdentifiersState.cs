/*
 * Holds the list of app identifiers as JSON data, plus a lookup from each identifier's tag to its
 * entry. Static paths name one asset in three places: a file under persistentDataPath, a Resources
 * text asset, and a release URL under the app config container. CreateInstance loads the first
 * source that parses and then rebuilds the tag lookup. The lookup must be refreshed whenever the
 * list is replaced.
 */
using RENNOVIA.FileStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace RENNOVIA.Services.DynamicLinks
{
	[Serializable]
	public class AppsIdentifiersState : MgBaseJSONData<AppsIdentifiersState>
	{
		public const int revision = 2;

		public const string nestedFolder = "svc-dynamic-links";

		private static string _assetName;

		private static string _localResource;

		private static string _remoteResource;

		[SerializeField]
		private string _schemaVersion = "20180124";

		[SerializeField]
		private int _codeVersion = 1000;

		[SerializeField]
		private List<AppIdentifierInfo> _identifiers = new List<AppIdentifierInfo>();

		/// <summary>
		/// Not serialized, so RefreshTags rebuilds it after loading instead of reading it from
		/// JSON.
		/// </summary>
		[NonSerialized]
		private Dictionary<string, AppIdentifierInfo> _tagIdentifiers = new Dictionary<string, AppIdentifierInfo>();

		public static string assetName
		{
			get
			{
				if (_assetName == null)
				{
					// Built once from the lowercased type name plus "-2", giving
					// "appsidentifiersstate-2".
					_assetName = typeof(AppsIdentifiersState).Name.ToLower() + "-" + 2;
				}
				return _assetName;
			}
		}

		public static string localResource
		{
			get
			{
				if (_localResource == null)
				{
					_localResource = Application.persistentDataPath + "/svc-dynamic-links/" + assetName + ".json";
				}
				return _localResource;
			}
		}

		public static string remoteResource
		{
			get
			{
				// Cached only once non-empty, so an empty result is rebuilt on the next read.
				if (string.IsNullOrEmpty(_remoteResource))
				{
					_remoteResource = Client.AppConfigContainer + "/release/" + assetName + ".json";
				}
				return _remoteResource;
			}
		}

		public static AppsIdentifiersState CreateDefaultInstance()
		{
			return CreateInstance(localResource);
		}

		public static AppsIdentifiersState CreateInstance(string uri)
		{
			AppsIdentifiersState appsIdentifiersState = null;
			// Sources are tried in order: the local file if it exists, then the bundled Resources
			// asset, then an empty instance.
			if (!string.IsNullOrEmpty(uri) && File.Exists(uri))
			{
				appsIdentifiersState = CreateFromFile(uri);
			}
			if (appsIdentifiersState == null)
			{
				TextAsset textAsset = Resources.Load<TextAsset>("svc-dynamic-links/" + assetName);
				if (textAsset != null)
				{
					appsIdentifiersState = CreateFromString(Encoding.UTF8.GetString(textAsset.bytes));
				}
			}
			if (appsIdentifiersState == null)
			{
				// The empty fallback skips RefreshTags; its tag lookup is already an empty
				// dictionary.
				return new AppsIdentifiersState();
			}
			appsIdentifiersState.RefreshTags();
			return appsIdentifiersState;
		}

		public List<AppIdentifierInfo> identifiers
		{
			get
			{
				return _identifiers;
			}
			set
			{
				// Replacing the list rebuilds the lookup, but changing the list in place does not.
				_identifiers = value;
				RefreshTags();
			}
		}

		public Dictionary<string, AppIdentifierInfo> tagIdentifiers
		{
			get
			{
				return _tagIdentifiers;
			}
		}

		public int codeVersion
		{
			get
			{
				return _codeVersion;
			}
		}

		public bool isEqualVersion(int otherCodeVersion)
		{
			return _codeVersion == otherCodeVersion;
		}

		public bool isEqualVersion(AppsIdentifiersState otherState)
		{
			return _codeVersion == otherState._codeVersion;
		}

		public bool SaveToFile()
		{
			string text = Application.persistentDataPath + "/svc-dynamic-links";
			// Creates the folder first so the local file has somewhere to be written.
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			return SaveToFile(localResource, true);
		}

		public void RefreshTags()
		{
			_tagIdentifiers.Clear();
			if (_identifiers == null)
			{
				return;
			}
			for (int i = 0; i < _identifiers.Count; i++)
			{
				// Dictionary.Add throws on a duplicate or null tag, which leaves the lookup partly
				// filled.
				_tagIdentifiers.Add(_identifiers[i].tag, _identifiers[i]);
			}
		}
	}
}
