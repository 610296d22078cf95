/*
 * Helpers for reading renderer bounds and for parenting, scaling and positioning transforms; the
 * bounds readers log a warning in debug builds and return an empty Bounds or zero size instead of
 * throwing, and the setters do nothing when the transform is null.
 */
using System;
using UnityEngine;
using RENNOVIA.RemoteAssets.Utils;

namespace RENNOVIA.Services.CrossPromotion
{
	public static class CrossUtils
	{
		public static Bounds GetRendBounds(Renderer rend)
		{
			try
			{
				return rend.bounds;
			}
			catch(Exception e)
			{
				if(Debug.isDebugBuild) Debug.LogWarning("GetRendBounds() failed! "+e+" At "+Time.time);
			}
			return default(Bounds);
		}

		public static Bounds GetRendBounds(GameObject obj)
		{
			try
			{
				return GetRendBounds(obj.GetComponent<Renderer>());
			}
			catch(Exception e)
			{
				if(Debug.isDebugBuild) Debug.LogWarning("GetObjRend() failed! "+e+" At "+Time.time);
			}
			return default(Bounds);
		}

		/// <summary>
		/// With takeScaleAway the world size is divided by the object's own local scale, e.g.
		/// bounds 4 wide at local scale 2 gives 2.
		/// </summary>
		public static Vector3 GetRendSize(GameObject obj, bool takeScaleAway = false)
		{
			try
			{
				Vector3 rendSize = GetRendBounds(obj).size;
				if(takeScaleAway)
				{
					Vector3 locScale = obj.transform.localScale;
					rendSize.x /= locScale.x;
					rendSize.y /= locScale.y;
					rendSize.z /= locScale.z;
				}
				return rendSize;
			}
			catch(Exception e)
			{
				if(Debug.isDebugBuild) Debug.LogWarning("GetRendSize() failed! "+e+" At "+Time.time);
			}
			return Vector3.zero;
		}

		/// <summary>
		/// Merges the first renderer's bounds with those of every other renderer whose world scale
		/// is non-zero in X and Y; with no renderers the index throws and the catch returns an
		/// empty Bounds.
		/// </summary>
		public static Bounds GetBoundsOfObjectGroupInWorldSpace(GameObject obj)
		{
			try
			{
				Renderer[] rends = obj.GetComponentsInChildren<Renderer>();
				Renderer firstRend = rends[0];
				Bounds outBounds = firstRend.bounds;
				foreach(Renderer r in rends)
				{
					if(r == firstRend) continue;
					if(Mathf.Approximately(r.transform.lossyScale.x, 0f)) continue;
					if(Mathf.Approximately(r.transform.lossyScale.y, 0f)) continue;
					outBounds.Encapsulate(r.bounds);
				}
				return outBounds;
			}
			catch(Exception e)
			{
				if(Debug.isDebugBuild) Debug.LogWarning("GetBoundsOfObjectGroupInWorldSpace() failed! "+e+" At "+Time.time);
			}
			return default(Bounds);
		}

		public static T SafeAddComponent<T>(GameObject gObj) where T : MonoBehaviour
		{
			if(gObj == null) return null;
			T comp = gObj.GetComponent<T>();
			if(comp == null) comp = gObj.AddComponent<T>();
			return comp;
		}

		public static void SetSize(Transform objTr, Vector3 baseSize, Vector3 targetSize)
		{
			if(objTr == null) return;
			// Fits inside the target in X and Y with one factor: base 10 by 20 into 30 by 30 gives
			// min(3, 1.5) = 1.5, and that factor is applied as world scale.
			float uniformScale = Mathf.Min(targetSize.x / baseSize.x, targetSize.y / baseSize.y);
			SetScale(objTr, new Vector3(uniformScale, uniformScale, targetSize.z / baseSize.z), false);
		}

		public static void SetScale(Transform objTr, Vector3 targetScale, bool scaleIsLocal = true)
		{
			if(objTr == null) return;

			Vector3 currLocTrans = objTr.localScale;
			if(!scaleIsLocal)
			{
				Vector3 objLossyScale = objTr.lossyScale;
				Vector3 objLossyScaleDivider = new Vector3(targetScale.x/objLossyScale.x, targetScale.y/objLossyScale.y, targetScale.z/objLossyScale.z);
				// Multiplies the current local scale by target over current world scale so the
				// world scale reaches the target; e.g. local 2, world 4, target 1 gives local 0.5.
				currLocTrans = Vector3.Scale(objTr.localScale, objLossyScaleDivider);
			}
			else
			{
				currLocTrans = targetScale;
			}

			// *******************
			if(currLocTrans.z > 1f) currLocTrans.z = 1f;
			// Both branches reach this point with Z already capped at 1.
			objTr.localScale = currLocTrans;
			// *******************
		}

		public static void SetPosition(Transform objTr, Vector3 targetPosition, bool positionIsLocal = false)
		{
			if(objTr == null) return;

			if(positionIsLocal) objTr.localPosition = targetPosition;
			else objTr.position = targetPosition;
		}

		public static void SetParent(Transform objTr, Transform parentTr, Vector3 localPosition, Vector3 localScale)
		{
			if(objTr == null) return;

			// Assigning parent keeps the world pose, which the next three lines then overwrite
			// with local values relative to the new parent.
			objTr.parent = parentTr;
			objTr.localPosition = localPosition;
			objTr.localScale = localScale;
			objTr.localRotation = Quaternion.identity;
		}

		public static void SetParent(Transform objTr, Transform parentTr, bool resetToParent = false)
		{
			if(objTr == null) return;

			if(resetToParent)
			{
				SetParent(objTr, parentTr, Vector3.zero, Vector3.one);
			}
			else
			{
				objTr.parent = parentTr;
			}
		}
	}
}
