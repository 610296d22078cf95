using Azure.StorageServices;
using RENNOVIA.FileStorage;
using OVH.StorageServices;
using RESTClient;
using System.IO;
using UnityEngine;

namespace RENNOVIA.FileStorage
{
	public static class Client
	{
		private static string _defaultServerKey = string.Empty;

		private static string _alServerKey = string.Empty;

		private static string _cpServerKey = string.Empty;

		private static string defaultServerKey
		{
			get
			{
				if (string.IsNullOrEmpty(_defaultServerKey))
				{
					_defaultServerKey = new RennoviaAnalyticsKey("ss", "ssSrv").SetStore().ToString();
				}
				return _defaultServerKey;
			}
		}

		private static string alServerKey
		{
			get
			{
				if (string.IsNullOrEmpty(_alServerKey))
				{
					_alServerKey = new RennoviaAnalyticsKey("ss", "alSrv").SetStore().ToString();
				}
				return _alServerKey;
			}
		}

		private static string cpServerKey
		{
			get
			{
				if (string.IsNullOrEmpty(_cpServerKey))
				{
					_cpServerKey = new RennoviaAnalyticsKey("ss", "cpSrv").SetStore().ToString();
				}
				return _cpServerKey;
			}
		}

		private static bool _isInited = false;

		private static MageAppStorageServices _defaultStorageService;

		private static MageAppStorageServices _shellStorageService;

		private static MageAppStorageServices _alStorageService;

		private static MageAppStorageServices _cpStorageService;

		private static Azure.StorageServices.StorageServiceClient _azureClient = null;

		private static Azure.StorageServices.BlobService _azureBlobService = null;

		private static OVH.StorageServices.StorageServiceClient _ovhClient = null;

		private static OVH.StorageServices.StorageService _ovhStorageService = null;

		private static RestClient defaultClient => GetStorageClient(_defaultStorageService);

		private static RestClient audioLoaderClient => GetStorageClient(_alStorageService);

		private static RestClient crossPromotionClient => GetStorageClient(_cpStorageService);

		private static RestClient GetStorageClient(MageAppStorageServices service)
		{
			Init();
			switch (service)
			{
			case MageAppStorageServices.Azure:
				return azureClient;
			case MageAppStorageServices.OVH:
				return ovhClient;
			default:
				return azureClient;
			}
		}

		public static StorageServiceBase StorageService { get { Init(); return GetStorageService(_defaultStorageService); } } // Init first, so the first call reads the chosen service

		public static StorageServiceBase StorageServiceForShell { get { Init(); return GetStorageService(_shellStorageService); } }

		public static StorageServiceBase StorageServiceForAudioLoader { get { Init(); return GetStorageService(_alStorageService); } }

		public static StorageServiceBase StorageServiceForCrossPromo { get { Init(); return GetStorageService(_cpStorageService); } }

		public static StorageServiceBase GetStorageService(MageAppStorageServices service)
		{
			Init();
			switch (service)
			{
			case MageAppStorageServices.Azure:
				return azureBlobService;
			case MageAppStorageServices.OVH:
				return ovhStorageService;
			default:
				return azureBlobService;
			}
		}

		public static string AppConfigContainer => "app-config";

		public static string AppCommunicationContainer => "app-communication";

		public static string AppFilesContainer => "app-files";

		public static Azure.StorageServices.StorageServiceClient azureClient
		{
			get
			{
				if (_azureClient == null)
				{
					_azureClient = Azure.StorageServices.StorageServiceClient.Create("YOUR_STORAGE_ACCOUNT", "YOUR_STORAGE_ACCESS_KEY", "2017-04-17");
				}
				return _azureClient;
			}
		}

		public static Azure.StorageServices.BlobService azureBlobService
		{
			get
			{
				if (_azureBlobService == null)
				{
					_azureBlobService = azureClient.GetBlobService();
				}
				return _azureBlobService;
			}
		}

		public static OVH.StorageServices.StorageServiceClient ovhClient
		{
			get
			{
				if (_ovhClient == null)
				{
					_ovhClient = OVH.StorageServices.StorageServiceClient.Create();
				}
				return _ovhClient;
			}
		}

		public static OVH.StorageServices.StorageService ovhStorageService
		{
			get
			{
				if (_ovhStorageService == null)
				{
					_ovhStorageService = ovhClient.GetBlobService();
				}
				return _ovhStorageService;
			}
		}

		public static void Init()
		{
			if (!_isInited)
			{
				_defaultStorageService = AppSettings.instance.FileStorage.defaultStorage;
				_alStorageService = AppSettings.instance.FileStorage.StorageForAudioLoader;
				_cpStorageService = AppSettings.instance.FileStorage.StorageForCrossPromo;
				_shellStorageService = AppSettings.instance.FileStorage.StorageForShell;
				RemoteSettings.Updated += UpdateRemoteSettingsValues;
				if (MgLocalPrefs.instance.HasKey(defaultServerKey))
				{
					int num = 0;
					MgLocalPrefs.instance.GetInt(defaultServerKey, ref num);
					_defaultStorageService = (MageAppStorageServices)num;
				}
				if (MgLocalPrefs.instance.HasKey(alServerKey))
				{
					int num2 = 0;
					MgLocalPrefs.instance.GetInt(alServerKey, ref num2);
					_alStorageService = (MageAppStorageServices)num2;
				}
				if (MgLocalPrefs.instance.HasKey(cpServerKey))
				{
					int num3 = 0;
					MgLocalPrefs.instance.GetInt(cpServerKey, ref num3);
					_cpStorageService = (MageAppStorageServices)num3;
				}
				Debug.Log("Client: Init: Current storage services: Default: " + _defaultStorageService.ToString() + "; Audio Loader: " + _alStorageService.ToString() + "; Cross Promo: " + _cpStorageService.ToString() + ".");
				_isInited = true;
			}
		}

		private static void UpdateRemoteSettingsValues()
		{
			int num = (int)_defaultStorageService;
			num = RemoteSettings.GetInt(defaultServerKey, num);
			if (num != (int)_defaultStorageService)
			{
				_defaultStorageService = (MageAppStorageServices)num;
				MgLocalPrefs.instance.SetInt(defaultServerKey, num);
				Debug.Log("Client: UpdateRemoteSettingsValues: Current default storage service: " + _defaultStorageService.ToString() + "; Updated from RemoteSettings.");
			}
			num = (int)_alStorageService;
			num = RemoteSettings.GetInt(alServerKey, num);
			if (num != (int)_alStorageService)
			{
				_alStorageService = (MageAppStorageServices)num;
				MgLocalPrefs.instance.SetInt(alServerKey, num);
				Debug.Log("Client: UpdateRemoteSettingsValues: Current AudioLoader storage service: " + _alStorageService.ToString() + "; Updated from RemoteSettings.");
			}
			num = (int)_cpStorageService;
			num = RemoteSettings.GetInt(cpServerKey, num);
			if (num != (int)_cpStorageService)
			{
				_cpStorageService = (MageAppStorageServices)num;
				MgLocalPrefs.instance.SetInt(cpServerKey, num);
				Debug.Log("Client: UpdateRemoteSettingsValues: Current CROSS storage service: " + _cpStorageService.ToString() + "; Updated from RemoteSettings.");
			}
		}
	}
}
