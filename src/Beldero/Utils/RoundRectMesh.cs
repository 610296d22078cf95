/*
 * Draws the same rounded rectangle as a world-space object with a MeshFilter, MeshRenderer and
 * BoxCollider2D, and adds any of these components that are missing. Pivot and size are plain
 * fields instead of RectTransform data. OnWillRenderObject drives per-render work through
 * UpdateFrame: it syncs the shadow object, resizes for fitToChildren, and refreshes the material,
 * mesh and collider. It then widens the material's border blur to at least one screen pixel for
 * the current camera. As in the UI version, an object whose `material` passes
 * `RoundRect.Dependent` acts as a shadow and is fed by its owner.
 */
using UnityEngine ;
using UnityEngine.EventSystems ;

namespace Beldero.Utils {
[ExecuteInEditMode]
public class RoundRectMesh : MonoBehaviour {
	/// <summary>
	/// `mesh` and `mat` are created through RoundRect and destroyed in OnDestroy.
	/// </summary>
	Mesh			mesh ;
	Material		mat ;
	Transform		tfm ;
	MeshFilter		mesh_filter ;
	MeshRenderer	_renderer ;
	BoxCollider2D	_collider ;

	bool isShadow { get { return RoundRect.Dependent( material ) ; } }

	//	----------------------------------------

	public Vector2	pivot = new Vector2( 0.5f, 0.5f ) ;
	/// <summary>
	/// `pivot` is normalized (0 to 1) and `size` is in local units; `rect` and `expand_rect` derive
	/// from them.
	/// </summary>
	public Vector2	size = new Vector2( 100f, 100f ) ;
	public Color	color = Color.white ;
	public bool		raycastTarget = true ;

	Vector2			expand_size = Vector2.zero ;
	Rect			total_rect = new Rect() ;

	public Material	material ;

	public RoundRect		roundRect ;
	public RoundRectMesh	shadowObject ;

	//	----------------------------------------

	void Awake( ) {
		if ( roundRect == null ) roundRect = new RoundRect() ;

		tfm = transform ;

		CacheComponents() ;
	}

	void OnEnable( ) {
		CacheComponents() ;
		UpdateGeometry() ;
	}

	//	----------------------------------------

	void CacheComponents( ) {
		// Each component is looked up first and added only if it is missing. Most methods call
		// this again, so they also work on a shadow whose owner calls them before its Awake.
		if ( !mesh_filter )  mesh_filter = GetComponent<MeshFilter >() ;
		if ( !mesh_filter )  mesh_filter = gameObject.AddComponent<MeshFilter>() ;
		if ( !_renderer   )  _renderer   = GetComponent<MeshRenderer >() ;
		if ( !_renderer   )  _renderer   = gameObject.AddComponent<MeshRenderer>() ;
		if ( !_collider   )  _collider   = GetComponent<BoxCollider2D >() ;
		if ( !_collider   )  _collider   = gameObject.AddComponent<BoxCollider2D>() ;
	}

	//	----------------------------------------

	void UpdateMat( ) {
		if ( isShadow ) return ;

		CacheComponents() ;

		// With pivot (0.5,0.5) and size (100,100), `rect` is (-50,-50,100,100) with center (0,0);
		// pivot (0,0) moves the center to (50,50).
		var _rect = rect ;
		var _size = size ;

		// A local copy goes by ref, so the public `size` field is left unchanged.
		roundRect.UpdateMaterial( ref mat, material, ref _size ) ;

		_renderer.sharedMaterial = mat ;

		if ( shadowObject ) {
			shadowObject.CacheComponents() ;

			shadowObject.material = mat ;
			RoundRect.UpdateShadowMaterial( ref shadowObject.mat, mat ) ;
			// The shadow's renderer gets the shadow material, not the shared `mat`.
			shadowObject._renderer.sharedMaterial = shadowObject.mat ;
		}

		if ( RoundRect.UpdateRect( _rect.center, _size, mat, color, ref expand_size, ref total_rect, shadowObject ) ) UpdateGeometry() ;
	}

	//	----------------------------------------

	float last_update_time = -1f ;

	void OnWillRenderObject( ) {
		// UpdateFrame is skipped when `realtimeSinceStartup` equals the value from the previous
		// call.
		if ( Time.realtimeSinceStartup != last_update_time ) {
			last_update_time = Time.realtimeSinceStartup ;
			UpdateFrame() ;
		}

		var camera		= Camera.current ;
		// `Camera.current` can be null here, and then the blur adjustment is skipped.
		if ( !camera   ) return ;

		if ( !mat     )	UpdateMat() ;

		var pixel_size	= camera.PixelSize( tfm ).magnitude / Mathf.Sqrt( 2f ) ;

		mat.SetFloat( "_BorderBlur", Mathf.Max( mat.GetFloat( "_BorderBlur" ), pixel_size ) ) ;
	}

	//	----------------------------------------

	void OnDestroy( ) {
		if ( Application.isPlaying ) {
			if ( mesh   ) Destroy ( mesh					) ;
			if ( mat	) Destroy ( mat						) ;
			if ( shadowObject	) Destroy ( shadowObject.gameObject ) ;
		} else {
			if ( mesh   ) DestroyImmediate ( mesh					) ;
			if ( mat	) DestroyImmediate ( mat					) ;
			if ( shadowObject	) DestroyImmediate ( shadowObject.gameObject ) ;
		}
	}

	//	----------------------------------------

	void UpdateFrame( ) {
		if ( isShadow ) return ;

		if ( shadowObject ) {
			var s_tfm = shadowObject.transform ;

			RoundRect.UpdateShadowMatrix( tfm, s_tfm ) ;

			shadowObject.pivot			= pivot ;
			shadowObject.size			= size ;
			shadowObject.expand_size	= expand_size ;
			shadowObject.total_rect		= total_rect ;
			shadowObject.material		= mat ;
			shadowObject.raycastTarget	= false ;
			// The shadow's raycastTarget is false, so this only disables its collider.
			shadowObject.UpdateCollider() ;
			shadowObject.UpdateGeometry() ;
		}

		Bounds bounds = new Bounds() ;

		if ( roundRect.fitToChildren == true && transform.UpdateBounds( ref bounds, true, false ) != 0 ) {
			// UpdateMat runs before the pivot is set so that `expand_size` is recomputed for the
			// new size.
			size	= (Vector2)bounds.size + roundRect.fitMargin * 2f ;
			UpdateMat() ;
			// The pivot moves so the rect centers on the child bounds. For example, bounds center
			// (20,0) with expand_size (200,100) gives pivot (0.4, 0.5).
			pivot	= new Vector2( 0.5f - bounds.center.x / expand_size.x, 0.5f - bounds.center.y / expand_size.y ) ;
			UpdateGeometry() ;
		} else {
			UpdateMat() ;
			UpdateCollider() ;
		}
	}

	//	----------------------------------------

	void UpdateGeometry( ) {
		CacheComponents() ;

		// `mesh` goes by ref so PopulateMesh can create it on the first call.
		RoundRect.PopulateMesh( ref mesh, pivot, size, expand_size, total_rect, isShadow ? Color.clear : color ) ;
		mesh_filter.sharedMesh = mesh ;

		UpdateCollider() ;
	}

	//	----------------------------------------

	static Vector2 min_coll_size = new Vector2( 0.01f, 0.01f ) ;

	void UpdateCollider( ) {
		CacheComponents() ;

		_collider.enabled = raycastTarget ;

		if ( raycastTarget == false ) return ;

		if ( !mat ) UpdateMat() ;

		float border_rad  = mat.GetFloat( "_BorderRadius" ) ;
		Rect expand_rect  = this.expand_rect ;

		_collider.offset  = expand_rect.center ;
		// The box shrinks by the radius on every side and edgeRadius grows it back with rounded
		// corners. For example, expand 100x60 with radius 10 gives size (80,40) and edgeRadius 10,
		// so the outer extent is 100x60.
		_collider.size    = Vector2.Max( expand_rect.size - Vector2.one * ( border_rad * 2f ), min_coll_size ) ;
		// The radius is capped at half the shorter side so the rounded edge cannot exceed the
		// rect.
		_collider.edgeRadius = Mathf.Min( border_rad, Mathf.Min( expand_size.x, expand_size.y ) * 0.5f ) ;
	}

	//	==================================================

	Rect rect {
		get {
			return new Rect( Vector2.Scale( -pivot, size ), size ) ;
		}
	}
	Rect expand_rect {
		get {
			return new Rect( -pivot.x * expand_size.x, -pivot.y * expand_size.y, expand_size.x, expand_size.y ) ;
		}
	}

	public Material materialForRendering {
		get {
			if ( !mat  ) UpdateMat() ;
			return mat ;
		}
	}
	public Texture mainTexture {
		get {
			if ( !mat  ) UpdateMat() ;
			return mat.mainTexture ;
		}
	}
}
}
