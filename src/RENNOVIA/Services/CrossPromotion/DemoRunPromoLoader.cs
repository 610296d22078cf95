/*
 * On start, sets the promo count to one for the none language, then loads promos for the current
 * language.
 */
using UnityEngine;
using RENNOVIA.RemoteAssets;

namespace RENNOVIA.Services.CrossPromotion
{
	public class DemoRunPromoLoader : MonoBehaviour
	{
		void Start()
		{
			GlobalSingletonBehaviour<CrossManager>.instance.SetNumberOfPromosForLanguage(MageAppUILang.none, 1);
			GlobalSingletonBehaviour<CrossManager>.instance.LoadPromoForCurrentLanguage();
		}
	}
}
