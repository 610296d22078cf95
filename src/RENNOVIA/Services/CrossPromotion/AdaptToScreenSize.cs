/*
 * Centers this object on the main camera in X and Y, keeps its own Z, and stretches its renderer
 * to cover the orthographic view plus 50 units per axis.
 */
using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
	public class AdaptToScreenSize : MonoBehaviour
	{
		public bool refreshOnStart;

		public void Refresh()
		{
			Vector2 frustrumSize = new Vector2(Camera.main.orthographicSize * Camera.main.aspect * 2 + 50f, Camera.main.orthographicSize * 2 + 50f);
			Vector2 frustrumPos = new Vector2(Camera.main.transform.position.x, Camera.main.transform.position.y);
			transform.position = new Vector3(frustrumPos.x, frustrumPos.y, transform.position.z);
			Vector3 rendSize = CrossUtils.GetRendSize(base.gameObject, true);
			if(rendSize.x > 0f && rendSize.y > 0f)
			{
				if(rendSize.x < frustrumSize.x || rendSize.y < frustrumSize.y)
				{
					// When either unscaled axis falls short, both axes are set to view size over
					// unscaled size, so an axis that is already wider can shrink; e.g. view 150 by
					// 110 with renderer 200 by 100 gives 0.75 by 1.1.
					transform.localScale = new Vector3(frustrumSize.x / rendSize.x, frustrumSize.y / rendSize.y, 1f);
				}
			}
		}

		void Start()
		{
			if(refreshOnStart) Refresh();
		}
	}
}
