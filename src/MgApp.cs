/*
 * Defines serializable enums that describe an app: aspect ratio, brand, country, platform,
 * referral source, store, pricing type, UI language, view events, view modes and video ad results.
 * Several of them assign explicit values out of declaration order, so compare members by value,
 * not by position.
 */
using System;
using UnityEngine;

[Serializable]
public enum MageAppAspectRatio
{
	/// <summary>
	/// Aspect4by3 follows -1 and is therefore 0; the next three members are 1 to 3.
	/// </summary>
	Aspect5by4 = -1,
	Aspect4by3,
	Aspect3by2,
	Aspect16by10,
	Aspect16by9,
	AspectOthers = -2
}

[Serializable]
public enum MageAppBrand
{
	MAGE = 1,
	BELDERO,
	WOOOW,
	PUBLISHER = 6
}

[Serializable]
public enum MageAppCountryCode
{
	/// <summary>
	/// UN is 0 and the default; the members are not listed in numeric order.
	/// </summary>
	UN = 0,
	AU = 36,
	AT = 40,
	BR = 76,
	BE = 56,
	BY = 112,
	CA = 124,
	CN = 156,
	TW = 158,
	FR = 250,
	DE = 276,
	HK = 344,
	IL = 376,
	IN = 356,
	ID = 360,
	IT = 380,
	JP = 392,
	KZ = 398,
	KR = 410,
	MY = 458,
	MX = 484,
	PT = 620,
	RU = 643,
	SG = 702,
	ES = 724,
	CH = 756,
	TH = 764,
	TR = 792,
	UA = 804,
	US = 840,
	GB = 826,
	UZ = 860
}

[Serializable]
public enum MageAppPlatform
{
	/// <summary>
	/// Each value equals one RuntimePlatform member, so casting Application.platform yields the
	/// matching member; any other platform gives an unnamed value.
	/// </summary>
	unityeditor = RuntimePlatform.OSXEditor,
	ios = RuntimePlatform.IPhonePlayer,
	android = RuntimePlatform.Android,
	wsa = RuntimePlatform.WSAPlayerX86,
	tvos = RuntimePlatform.tvOS
}

[Serializable]
public enum MageAppReferalsSource
{
	Push,
	Cross,
	Other = 5
}

[Serializable]
public enum MageAppStore
{
	std = 1,
	apple,
	google,
	amazon = 5,
	appletv = 4
}

[Serializable]
public enum MageAppType
{
	freemium,
	paid,
	free,
	paywall = 4
}

[Serializable]
public enum MageAppUILang
{
	none,
	en,
	ru,					// 2
	ja,					// 3
	fr,					// 4
	es,					// 5
	it,					// 6
	pt,					// 7
	de,					// 8
	zh,					// 9
	ko,					// 10
	tr,					// 11
	uk,					// 12
	hi,					// 13
	id,					// 14
	ms,					// 15

	/// <summary>
	/// A regional variant is its base value times 100 plus one: ms is 15 and msMY is 1501. enAU is
	/// 102 because it comes next after enGB.
	/// </summary>
	enGB = 101,			// 101
	enAU,				// 102
	esMX = 501,			// 501
	ptBR = 701,			// 701
	deAT = 801,			// 801
	zh_tw = 901,		// 901
	msMY = 1501,		// 1501
	NONE = none,
}

[Serializable]
public enum MageAppUIViewEvent
{
	None,
	LangUI,
	CreateUIView,
	ShowUIView,
	CloseUIView,
	AfterCloseUIView = 7,
	BeforeCreateUIView = 5,
	CancelCreateUIView,
}
		
[Serializable]
[Flags]
public enum MageAppUIViewMode
{
	/// <summary>
	/// The flag bits combine with |, so InfoView | HelpView is 3; none and Clean are both 0.
	/// </summary>
	none = 0, Clean = none,
	InfoView = 1,
	HelpView = 2,
	SettingsView = 4,
	CrossPromotionView = 8,
	ParentalGateView = 16,
	BuyFullVersionView = 32,
	FadingView = 64,
	ReviewView = 128,
	InfoWithInAppView = 256,

	InAppView = 512,
	InAppActionView = 1024,

	SceneObjectView = 2048,
	PlayMakerView = 4096,
	DummyView = 8192,
    AppLinksView = 16384
}

[Serializable]
public enum MageAppVideoAdsResult
{
	reject = -1,
	failed = 0,
	skipped = 1,
	finished = 2
}
