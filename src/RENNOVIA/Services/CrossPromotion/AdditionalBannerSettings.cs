/*
 * Asset holding the close-button and background prefabs that banner originals instantiate into
 * each banner template.
 */
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
	public class AdditionalBannerSettings : ScriptableObject
	{
		[Tooltip("Префаб кнопки закрытия, подставляемый в баннер.")]
		public GameObject closeButtonPrefab;
		[Tooltip("Префаб фона, подставляемый в баннер.")]
		public GameObject lockScreenPrefab;
	}
}
