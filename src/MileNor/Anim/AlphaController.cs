/*
 * Each LateUpdate, writes the alpha field into the color of this object's Renderer material,
 * keeping its RGB. The write is skipped when alpha has not changed since the last one.
 */
using UnityEngine;

namespace MileNor.Anim
{
	/// <summary>
	/// 影響Renderer物件(material.color)的Alpha
	/// </summary>
	[DisallowMultipleComponent]
	[ExecuteInEditMode]
	public class AlphaController : MonoBehaviour
	{
		/// <summary>
		/// 要調整的Alpha值
		/// </summary>
		[Range(0, 1)]
		public float alpha = 0f;

		[System.NonSerialized]
		public bool useSharedMaterial = false;

		#region private member

		private Renderer _rnd;

		private Color _color;

		/// <summary>
		/// Starts at -1, outside the 0 to 1 range, so the first LateUpdate with a material applies
		/// alpha even when it is 0.
		/// </summary>
		private float _lastAlpha = -1f;

		/// <summary>
		/// Material copy created by this component, and the material it was copied from.
		/// </summary>
		private Material _instMat;

		private Material _origMat;

		private void Awake()
		{
			this._rnd = GetComponent<Renderer>();
		}

		private void LateUpdate()
		{
			if (this._rnd == null)
				return;

			if (Mathf.Approximately(this.alpha, this._lastAlpha))
				return;

			Material _before = this._rnd.sharedMaterial;
			Material _m = (this.useSharedMaterial) ? this._rnd.sharedMaterial : this._rnd.material;
			if (!this.useSharedMaterial && this._instMat == null && _m != null && _m != _before)
			{
				this._instMat = _m;
				this._origMat = _before;
			}
			if (_m == null)
				return;

			this._color = _m.color;
			this._color.a = this.alpha;

			_m.color = this._color;

			this._lastAlpha = this.alpha;
		}

		private void OnDestroy()
		{
			if (this._instMat == null)
				return;

			if (this._rnd != null && this._rnd.sharedMaterial == this._instMat)
				this._rnd.sharedMaterial = this._origMat;

			if (Application.isPlaying)
				Destroy(this._instMat);
			else
				DestroyImmediate(this._instMat);

			this._instMat = null;
			this._origMat = null;
		}

		#endregion
	}
}
