/*
 * Project-wide settings asset, loaded once, holding a brand, a default settings block and one
 * settings block per runtime platform. Each block is a set of package and debug switches plus a
 * store choice. Private fields are hidden in the inspector and exposed again through properties
 * ordered just after their field, for example field 3.1 and property 3.11. activePlatformSettings
 * picks the block for the running platform. GetAssetNameToActivePlatform turns a base asset name
 * into one that includes the platform and the store.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrjSettings : FullInspector.BaseScriptableObject<FullInspector.FullSerializerSerializer>
{
	/// <summary>
	/// Serializable block of switches for one platform; every field except the store choice is a
	/// bool.
	/// </summary>
	[Serializable]
	public class PrjPlatformSettings
	{
		/// <summary>
		/// Each field is tagged InspectorHidePrimary, and its public property is tagged
		/// ShowInInspector at a slightly higher order, such as 3.1 here and 3.11 on usingPush.
		/// </summary>
		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(3.1)]
		[SerializeField]
		private bool _usingPush;

		[FullInspector.InspectorOrder(3.2)]
		[FullInspector.InspectorHidePrimary]
		[SerializeField]
		private bool _usingAds;

		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(6.1)]
		[SerializeField]
		private bool _usingIAP;

		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(6.5)]
		[SerializeField]
		private bool _usingGalleryScreenshot;

		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(6.6)]
		[SerializeField]
		private bool _usingOBB;

		[SerializeField]
		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(6.7)]
		private bool _usingFBA;

		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(6.8)]
		[SerializeField]
		private bool _usingFBDL;

		/// <summary>
		/// Debug switches use the 20.x order range, so they come after the 3.x and 6.x package
		/// switches.
		/// </summary>
		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(20.0)]
		[SerializeField]
		private bool _fileLog;

		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(20.1)]
		[SerializeField]
		private bool _mageDebug;

		[SerializeField]
		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(20.2)]
		private bool _iapDebug;

		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(20.3)]
		[SerializeField]
		private bool _dlcDebug;

		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(20.4)]
		[SerializeField]
		private bool _pushDebug;

		[FullInspector.InspectorOrder(20.5)]
		[SerializeField]
		[FullInspector.InspectorHidePrimary]
		private bool _fileStorageDebug;

		[FullInspector.InspectorOrder(20.6)]
		[FullInspector.InspectorHidePrimary]
		[SerializeField]
		private bool _tvDebug;

		[SerializeField]
		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(20.72)]
		private bool _prefsDebug;

		/// <summary>
		/// The store defaults to std and also feeds GetAssetNameToActivePlatform.
		/// </summary>
		[SerializeField]
		[FullInspector.InspectorOrder(1.0)]
		[FullInspector.InspectorHidePrimary]
		private MageAppStore _appStore = MageAppStore.std;

		/// <summary>
		/// These four package switches default to true; all other switches default to false.
		/// </summary>
		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(3.0)]
		[SerializeField]
		private bool _usingInputMT = true;

		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(6.2)]
		[SerializeField]
		private bool _usingPlayMaker = true;

		[FullInspector.InspectorOrder(6.3)]
		[FullInspector.InspectorHidePrimary]
		[SerializeField]
		private bool _usingAnima2d = true;

		[SerializeField]
		[FullInspector.InspectorHidePrimary]
		[FullInspector.InspectorOrder(6.4)]
		private bool _usingUni2d = true;

		[FullInspector.InspectorOrder(1.1)]
		[FullInspector.ShowInInspector]
		public MageAppStore appStore
		{
			get
			{
				return _appStore;
			}
			set
			{
				_appStore = value;
			}
		}

		/// <summary>
		/// The first property of each group carries the header and margin: 3.01 for Mage packages,
		/// 6.11 for third-party packages and 20.01 for debug settings.
		/// </summary>
		[FullInspector.InspectorHeader("Mage packages")]
		[FullInspector.InspectorOrder(3.01)]
		[FullInspector.InspectorMargin(8)]
		[FullInspector.InspectorTooltip("MAGE_MT - InputMT для поддержки мультитач в проектах без мультитач")]
		[FullInspector.ShowInInspector]
		public bool usingInputMT
		{
			get
			{
				return _usingInputMT;
			}
			// With a private setter, code outside this class can read the value but not change it.
			private set
			{
				_usingInputMT = value;
			}
		}

		[FullInspector.InspectorOrder(3.11)]
		[FullInspector.ShowInInspector]
		public bool usingPush
		{
			get
			{
				return _usingPush;
			}
			private set
			{
				_usingPush = value;
			}
		}

		[FullInspector.InspectorTooltip("MAGE_ADS - On/off Ads")]
		[FullInspector.InspectorOrder(3.21)]
		[FullInspector.ShowInInspector]
		public bool usingAds
		{
			get
			{
				return _usingAds;
			}
			private set
			{
				_usingAds = value;
			}
		}

		[FullInspector.InspectorHeader("3rd party packages")]
		[FullInspector.InspectorOrder(6.11)]
		[FullInspector.InspectorMargin(8)]
		[FullInspector.ShowInInspector]
		[FullInspector.InspectorName("using IAP")]
		public bool usingIAP
		{
			get
			{
				return _usingIAP;
			}
			private set
			{
				_usingIAP = value;
			}
		}

		[FullInspector.InspectorName("using Play Maker")]
		[FullInspector.InspectorOrder(6.21)]
		[FullInspector.ShowInInspector]
		public bool usingPlayMaker
		{
			get
			{
				return _usingPlayMaker;
			}
			private set
			{
				_usingPlayMaker = value;
			}
		}

		[FullInspector.InspectorName("using Anima 2d")]
		[FullInspector.InspectorOrder(6.31)]
		[FullInspector.ShowInInspector]
		public bool usingAnima2d
		{
			get
			{
				return _usingAnima2d;
			}
			private set
			{
				_usingAnima2d = value;
			}
		}

		[FullInspector.InspectorOrder(6.41)]
		[FullInspector.InspectorName("using Uni 2d")]
		[FullInspector.ShowInInspector]
		public bool usingUni2d
		{
			get
			{
				return _usingUni2d;
			}
			private set
			{
				_usingUni2d = value;
			}
		}

		[FullInspector.InspectorOrder(6.51)]
		[FullInspector.ShowInInspector]
		public bool usingGalleryScreenshot
		{
			get
			{
				return _usingGalleryScreenshot;
			}
			private set
			{
				_usingGalleryScreenshot = value;
			}
		}

		[FullInspector.ShowInInspector]
		[FullInspector.InspectorName("using OBB")]
		[FullInspector.InspectorOrder(6.61)]
		public bool usingOBB
		{
			get
			{
				return _usingOBB;
			}
			// Unlike most switches, usingOBB, usingFBA and usingFBDL have public setters, so other
			// code can change them at run time.
			set
			{
				_usingOBB = value;
			}
		}

		[FullInspector.InspectorName("using FireBase Analytics")]
		[FullInspector.InspectorOrder(6.71)]
		[FullInspector.ShowInInspector]
		public bool usingFBA
		{
			get
			{
				return _usingFBA;
			}
			set
			{
				_usingFBA = value;
			}
		}

		[FullInspector.InspectorOrder(6.81)]
		[FullInspector.InspectorName("using FireBase Dynamic Links")]
		[FullInspector.ShowInInspector]
		public bool usingFBDL
		{
			get
			{
				return _usingFBDL;
			}
			set
			{
				_usingFBDL = value;
			}
		}

		[FullInspector.InspectorOrder(20.01)]
		[FullInspector.InspectorTooltip("MAGE_FILE_LOG - запись сообщений unity console в файл Application.persistentDataPath/AppLogs.txt")]
		[FullInspector.InspectorHeader("Debug settings")]
		[FullInspector.ShowInInspector]
		[FullInspector.InspectorMargin(8)]
		public bool fileLog
		{
			get
			{
				return _fileLog;
			}
			private set
			{
				_fileLog = value;
			}
		}

		[FullInspector.InspectorOrder(20.11)]
		[FullInspector.InspectorTooltip("MAGE_DEBUG - расширенный вывод сообщений в консоль")]
		[FullInspector.ShowInInspector]
		public bool mageDebug
		{
			get
			{
				return _mageDebug;
			}
			private set
			{
				_mageDebug = value;
			}
		}

		[FullInspector.InspectorTooltip("MAGE_IAP_DEBUG - тестовый режим для проверки IAP")]
		[FullInspector.InspectorOrder(20.21)]
		[FullInspector.InspectorName("IAP Debug")]
		[FullInspector.ShowInInspector]
		public bool iapDebug
		{
			get
			{
				return _iapDebug;
			}
			private set
			{
				_iapDebug = value;
			}
		}

		[FullInspector.InspectorName("DLC Debug")]
		[FullInspector.InspectorOrder(20.31)]
		[FullInspector.InspectorTooltip("MAGE_DLC_DEBUG - тестовый режим для проверки DLC")]
		[FullInspector.ShowInInspector]
		public bool dlcDebug
		{
			get
			{
				return _dlcDebug;
			}
			private set
			{
				_dlcDebug = value;
			}
		}

		[FullInspector.InspectorTooltip("MAGE_PUSH_DEBUG - тестовый режим для проверки push notification")]
		[FullInspector.InspectorOrder(20.41)]
		[FullInspector.ShowInInspector]
		public bool pushDebug
		{
			get
			{
				return _pushDebug;
			}
			private set
			{
				_pushDebug = value;
			}
		}

		[FullInspector.InspectorOrder(20.51)]
		[FullInspector.InspectorTooltip("MAGE_FS_DEBUG - тестовый режим для проверки file starage")]
		[FullInspector.ShowInInspector]
		public bool fileStorageDebug
		{
			get
			{
				return _fileStorageDebug;
			}
			private set
			{
				_fileStorageDebug = value;
			}
		}

		[FullInspector.InspectorOrder(20.61)]
		[FullInspector.InspectorTooltip("MAGE_TV_DEBUG - test mode for TV")]
		[FullInspector.InspectorName("TV Debug")]
		[FullInspector.ShowInInspector]
		public bool tvDebug
		{
			get
			{
				return _tvDebug;
			}
			private set
			{
				_tvDebug = value;
			}
		}

		[FullInspector.InspectorMargin(4)]
		[FullInspector.ShowInInspector]
		[FullInspector.InspectorOrder(20.73)]
		[FullInspector.InspectorTooltip("MAGE_PREFS_DEBUG - test mode for local prefs")]
		[FullInspector.InspectorName("Prefs Debug")]
		public bool prefsDebug
		{
			get
			{
				return _prefsDebug;
			}
			private set
			{
				_prefsDebug = value;
			}
		}

		/// <summary>
		/// MemberwiseClone copies each field, so changing a bool on the copy leaves the original
		/// untouched.
		/// </summary>
		public PrjPlatformSettings ShallowCopy()
		{
			return (PrjPlatformSettings)MemberwiseClone();
		}
	}

	private const string assetName = "PrjSettings";

	private const string subPath = "Settings/";

	/// <summary>
	/// Cached asset. Unity's overloaded equality treats a destroyed asset as null, so in that case
	/// it is loaded again.
	/// </summary>
	private static PrjSettings _instance;

	[FullInspector.InspectorOrder(2.0)]
	[SerializeField]
	[FullInspector.InspectorHidePrimary]
	private Dictionary<MageAppPlatform, PrjPlatformSettings> _platformSettings;

	[FullInspector.InspectorOrder(1.0)]
	[SerializeField]
	[FullInspector.InspectorHidePrimary]
	private MageAppBrand _brand = MageAppBrand.MAGE;

	/// <summary>
	/// Shown first in the inspector, at order 0.05, with a margin of 16.
	/// </summary>
	[FullInspector.InspectorMargin(16)]
	[SerializeField]
	[FullInspector.InspectorOrder(0.05)]
	[FullInspector.InspectorHidePrimary]
	private PrjPlatformSettings _defaultSettings = new PrjPlatformSettings();

	public static PrjSettings instance
	{
		get
		{
			try
			{
				if (null == _instance)
				{
					// On first use, loads through MgUnityHelper with "Settings/", "PrjSettings"
					// and ".asset". If that returns null without throwing, the next read tries
					// again.
					_instance = MgUnityHelper.CreateFromResources<PrjSettings>(subPath, "PrjSettings", ".asset");
				}
			}
			catch (Exception ex)
			{
				// Any exception leaves a fresh instance that holds only field defaults: brand MAGE
				// and a new default block.
				Debug.LogException(ex);
				_instance = CreateInstance<PrjSettings>();
			}
			return _instance;
		}
	}

	[FullInspector.InspectorOrder(1.1)]
	[FullInspector.ShowInInspector]
	public MageAppBrand brand
	{
		get
		{
			return _brand;
		}
		private set
		{
			_brand = value;
		}
	}

	[FullInspector.ShowInInspector]
	[FullInspector.InspectorOrder(1.2)]
	[FullInspector.NotSerialized]
	public MageAppPlatform activeRuntimePlatform
	{
		get
		{
			return MgUnityHelper.platform;
		}
	}

	[FullInspector.InspectorOrder(2.1)]
	[FullInspector.ShowInInspector]
	[FullInspector.InspectorHeader("Platform dependency settings")]
	[FullInspector.InspectorMargin(16)]
	[FullInspector.InspectorDivider]
	public PrjPlatformSettings activePlatformSettings
	{
		get
		{
			// The dictionary indexer throws KeyNotFoundException when the running platform has no
			// entry.
			MageAppPlatform key = MgUnityHelper.platform;
			return _platformSettings[key];
		}
		private set
		{
			MageAppPlatform key = MgUnityHelper.platform;
			_platformSettings.SafeSet(key, value);
		}
	}

	public static string GetAssetNameToActivePlatform(string assetName)
	{
		// Relies on activePlatformSettings, so it fails the same way when the running platform has
		// no entry. For a base name "shop", the result is "shop_" followed by the platform text,
		// "_", and the store text.
		MageAppStore appStore = instance.activePlatformSettings.appStore;
		return assetName + "_" + MgUnityHelper.platform.ConvertToString() + "_" + appStore.ConvertToString();
	}
}
