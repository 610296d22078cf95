using RENNOVIA.FileStorage;
using RESTClient;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RENNOVIA.FileStorage
{
	public static class AudioLoader
	{
		private const string _configversion_key = "_AL_VERSION";

		private const string filename = "versioncontrol.json";

		private static string _EVENT_START_LOADING = null;

		private static string _EVENT_FINISH_LOADING = null;

		private static string _EVENT_FAILED_LOADING = null;

		private static AudioVersions_r1 _audioVersions = null;

		private static AssetBundleCache _assetBundleCache = new AssetBundleCache();

		private static string EVENT_START_LOADING
		{
			get
			{
				if (string.IsNullOrEmpty(_EVENT_START_LOADING))
				{
					_EVENT_START_LOADING = new RennoviaAnalyticsKey("al", "start").SetStore().ToString();
				}
				return _EVENT_START_LOADING;
			}
		}

		private static string EVENT_FINISH_LOADING
		{
			get
			{
				if (string.IsNullOrEmpty(_EVENT_FINISH_LOADING))
				{
					_EVENT_FINISH_LOADING = new RennoviaAnalyticsKey("al", "finish").SetStore().ToString();
				}
				return _EVENT_FINISH_LOADING;
			}
		}

		private static string EVENT_FAILED_LOADING
		{
			get
			{
				if (string.IsNullOrEmpty(_EVENT_FAILED_LOADING))
				{
					_EVENT_FAILED_LOADING = new RennoviaAnalyticsKey("al", "failed").SetStore().ToString();
				}
				return _EVENT_FAILED_LOADING;
			}
		}

		public static bool isInited
		{
			get;
			private set;
		}

		public static bool isUpdated
		{
			get;
			private set;
		}

		private static string basePath
		{
			get
			{
				string text = Client.AppFilesContainer + "/";
				text += "release/";
				text = text + AppSettings.instance.appInfo.appTag + "/";
				text = text + PrjSettings.instance.activePlatformSettings.appStore + "/";
				return text + "audio/";
			}
		}

		public static DownloadingProgress GetAssetBundle(string bundleName, int attempts = 120, float attemptsDelay = 5f)
		{
			if (_audioVersions == null)
			{
				Init();
			}
			if (string.IsNullOrEmpty(bundleName))
			{
				Debug.Log("AudioLoader: GetAssetBundle(): Loading error!!! Bundle name is empty.");
				return null;
			}
			if (_audioVersions == null)
			{
				Debug.Log("AudioLoader: GetAssetBundle(): Loading error!!! Can't init AL version file.");
				return null;
			}
			int bundleVersion = GetBundleVersion(bundleName);
			if (bundleVersion < 0)
			{
				Debug.Log("AudioLoader: GetAssetBundle(): Loading error!!! No version for bundle '" + bundleName + "'.");
				return null;
			}
			string assetBundleUri = basePath + bundleName + "_" + bundleVersion;
			string text = bundleName + "_" + bundleVersion;
			BundleVersion bundleInfo = new BundleVersion(text, null, new Hash128(1u, 1u, 1u, 1u).ToString(), 0);
			AssetBundle assetBundle = _assetBundleCache.Get(text);
			if (assetBundle != null)
			{
				Debug.Log("AudioLoader: GetAssetBundle: Bundle is in memory: " + bundleName);
				return new DownloadingProgress(bundleInfo, assetBundle);
			}
			Func<RestRequest> recreateDwonloadRequest = delegate
			{
				return CreateRestRequest(assetBundleUri, new Hash128(1u, 1u, 1u, 1u));
			};
			RestRequest restRequest = recreateDwonloadRequest();
			if (restRequest == null)
			{
				Debug.Log("AudioLoader: GetAssetBundle: Can't create request for bundle: " + text);
				return null;
			}
			Debug.Log("AudioLoader: GetAssetBundle: Start loading bundle " + text);
			AnalyticsService.instance.TrackEvent(EVENT_START_LOADING, text);
			DownloadingProgress downloadingProgress = new DownloadingProgress(restRequest, bundleInfo, recreateDwonloadRequest, attempts, attemptsDelay);
			downloadingProgress.OnComplited += OnBundleDownloaded;
			return downloadingProgress;
		}

		private static RestRequest CreateRestRequest(string path, Hash128 hash128, uint crc = 0u)
		{
			return FileLoader.GetAssetBundleRequest(FileLoader.LoadSet.AUDIO_LOADER, path, hash128, crc);
		}

		private static void OnBundleDownloaded(DownloadingProgress downloadingProgress)
		{
			if (downloadingProgress.result != null)
			{
				if (downloadingProgress.TimePast > 0.8f)
				{
					Dictionary<string, object> evParams = new Dictionary<string, object>
					{
						{
							"bundle_name",
							downloadingProgress.name
						},
						{
							"past_time",
							downloadingProgress.TimePast
						},
						{
							"past_attempts",
							downloadingProgress.AttemptsPast
						},
						{
							"connection_quality",
							downloadingProgress.ConnectionQuality
						}
					};
					AnalyticsService.instance.TrackEvent(EVENT_FINISH_LOADING, evParams);
				}
				_assetBundleCache.Add(downloadingProgress.name, downloadingProgress.result);
			}
			else
			{
				Dictionary<string, object> evParams = new Dictionary<string, object>
				{
					{
						"bundle_name",
						downloadingProgress.name
					},
					{
						"past_time",
						downloadingProgress.TimePast
					},
					{
						"past_attempts",
						downloadingProgress.AttemptsPast
					},
					{
						"connection_quality",
						downloadingProgress.ConnectionQuality
					},
					{
						"last_response_code",
						downloadingProgress.responseCode
					}
				};
				AnalyticsService.instance.TrackEvent(EVENT_FAILED_LOADING, evParams);
			}
		}

		public static void Init()
		{
			if (!isInited)
			{
				_audioVersions = AudioVersionsEditor.instance.audioVersions;
				string value = null;
				if (MgLocalPrefs.instance.GetValue<string>("_AL_VERSION", ref value))
				{
					AudioVersions_r1 audioVersions_r = JsonUtility.FromJson<AudioVersions_r1>(value);
					if (audioVersions_r != null && _audioVersions != null && _audioVersions.VersionOfFile < audioVersions_r.VersionOfFile)
					{
						_audioVersions = audioVersions_r;
						Debug.Log("Loaded AL config file from prefs");
					}
					if (audioVersions_r != null && _audioVersions == null)
					{
						_audioVersions = audioVersions_r;
						Debug.Log("Loaded AL config file from prefs");
					}
				}
				RemoteSettings.Updated += UpdateRemoteSettingsValue;
				isInited = true;
				Debug.Log("AudioLoader: Init: Current AL config file version: " + _audioVersions.VersionOfFile);
			}
		}

		private static void UpdateRemoteSettingsValue()
		{
			int def = 0;
			string key = new RennoviaAnalyticsKey("al", "configVersion").SetStore().ToString();
			if (!RemoteSettings.HasKey(key))
			{
				return;
			}
			if (RemoteSettings.GetInt(key, def) > _audioVersions.VersionOfFile)
			{
				Debug.Log("Detected new version of AL config file: Start loading...");
				int storage = 5;
				FileLoader.GetTextBlob((FileLoader.LoadSet)storage, OnLoadedNewConfig, basePath + filename);
			}
			else
			{
				Debug.Log("AL used newest version of AL config file");
				isUpdated = true;
			}
		}

		private static void OnLoadedNewConfig(RestResponse response)
		{
			if (response.IsError)
			{
				Debug.Log("AudioLoader: OnLoadedNewConfig(): Load error! " + response.ErrorMessage + "\nUrl: '" + response.Url + "'");
				return;
			}
			string content = response.Content;
			if (string.IsNullOrEmpty(content))
			{
				Debug.Log("AudioLoader: OnLoadedNewConfig(): Load error! no data! Check content !\nUrl: '" + response.Url + "'");
				return;
			}
			content = content.Substring(Math.Max(0, content.IndexOf('{')));
			AudioVersions_r1 audioVersions_r = JsonUtility.FromJson<AudioVersions_r1>(content);
			if (audioVersions_r.isEmpty())
			{
				Debug.Log("AudioLoader: OnLoadedNewConfig(): Load error! no data! Check content !\nUrl: '" + response.Url + "'");
				return;
			}
			if (audioVersions_r.VersionOfFile < _audioVersions.VersionOfFile)
			{
				Debug.Log("AudioLoader: OnLoadedNewConfig(): Load error! File loaded but it has older version!\nUrl: '" + response.Url + "'");
				return;
			}
			_audioVersions = audioVersions_r;
			MgLocalPrefs.instance.SetValue("_AL_VERSION", content);
			MgLocalPrefs.instance.Save(true);
			Debug.Log("AudioLoader: OnLoadedNewConfig(): config was loaded and updated. Now version is: " + _audioVersions.VersionOfFile);
			isUpdated = true;
		}

		private static int GetBundleVersion(string bundleName)
		{
			Version version = new Version(AppSettings.instance.appInfo.bundleVersion);
			version = new Version(version.Major, version.Minor, version.Build);
			if (_audioVersions == null || _audioVersions.VersionsInfo == null)
			{
				return -1;
			}
			foreach (AudioVersions_r1.AppBundleVersion item in _audioVersions.VersionsInfo)
			{
				if (item.GetAppVersion == version)
				{
					foreach (AudioVersions_r1.BundleVersions item2 in item.BundleVersions)
					{
						if (item2.Name == bundleName)
						{
							return item2.Version;
						}
					}
				}
			}
			return -1;
		}
	}
}
