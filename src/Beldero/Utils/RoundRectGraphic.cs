/*
 * Draws a rounded rectangle as a uGUI Graphic through RoundRect and can drive a second
 * RoundRectGraphic as its shadow. The main graphic builds its own material `mat` from `m_Material`
 * and gives it to the shadow. Each LateUpdate it copies its RectTransform layout, expand size and
 * total rect onto the shadow so both meshes line up. A graphic whose `m_Material` passes
 * `RoundRect.Dependent` skips material and layout work and fills its mesh with transparent vertex
 * color. `mat` is built lazily on the first read of `materialForRendering` or `mainTexture`.
 */
using UnityEngine ;
using UnityEngine.EventSystems ;
using UnityEngine.UI ;

namespace Beldero.Utils {
[ExecuteInEditMode]
public class RoundRectGraphic : Graphic {
	/// <summary>
	/// These two fields are filled by `RoundRect.UpdateRect` in UpdateMat and consumed by
	/// PopulateMesh. A shadow never computes them; its owner copies them in.
	/// </summary>
	Vector2			expand_size = Vector2.zero ;
	Rect			total_rect = new Rect() ;

	//	----------------------------------------

	bool isShadow { get { return RoundRect.Dependent( m_Material ) ; } }

	public RoundRect roundRect ;
	public RoundRectGraphic shadowObject ;

	/// <summary>
	/// This material is owned here and destroyed in OnDestroy. On a shadow it is set up by its
	/// owner through `UpdateShadowMaterial`.
	/// </summary>
	Material		mat ;
	RectTransform	rtfm ;

	//	----------------------------------------

	protected override void	Awake( ) {
		if ( roundRect == null ) roundRect = new RoundRect() ;

		rtfm = rectTransform ;
	}

	//	----------------------------------------
	// UI Mesh
	protected override void OnPopulateMesh( VertexHelper vh ) {
		RoundRect.PopulateMesh( vh, rtfm.pivot, rtfm.rect.size, expand_size, total_rect, isShadow ? Color.clear : color ) ;
	}

	//	----------------------------------------

	void UpdateMat( ) {
		if ( isShadow ) return ;

		var rect = rtfm.rect ;
		var size = rect.size ;

		// `size` goes by ref, so UpdateRect below sees whatever size UpdateMaterial leaves in it.
		roundRect.UpdateMaterial( ref mat, m_Material, ref size ) ;

		if ( shadowObject ) {
			// The shadow's `m_Material` becomes this graphic's `mat`, which is the value its own
			// isShadow test inspects.
			shadowObject.m_Material = mat ;
			RoundRect.UpdateShadowMaterial( ref shadowObject.mat, mat ) ;
		}

		// The geometry is rebuilt only when UpdateRect returns true.
		if ( RoundRect.UpdateRect( rect.center, size, mat, color, ref expand_size, ref total_rect, shadowObject ) ) UpdateGeometry() ;

		// For a square pixel (p, p) the magnitude is p·√2, so dividing by √2 gives p. For example,
		// (2, 2) gives 2.83 / 1.41 = 2.
		var pixel_size = canvas.PixelSize( rtfm ).magnitude / Mathf.Sqrt( 2f ) ;

		// Blur is raised to at least one pixel's width but is never lowered below the material's
		// current value.
		mat.SetFloat( "_BorderBlur", Mathf.Max( mat.GetFloat( "_BorderBlur" ), pixel_size ) ) ;
	}

	//	----------------------------------------

	protected override void OnDestroy( ) {
		// Outside play mode `Destroy` is not allowed, which is why DestroyImmediate is used there.
		// The shadow's GameObject is destroyed along with this one.
		if ( Application.isPlaying ) {
			if ( mat			) Destroy ( mat					) ;
			if ( shadowObject	) Destroy ( shadowObject.gameObject ) ;
		} else {
			if ( mat			) DestroyImmediate ( mat				) ;
			if ( shadowObject	) DestroyImmediate ( shadowObject.gameObject ) ;
		}
	}

	//	----------------------------------------

	void LateUpdate( ) {
		if ( isShadow ) return ;

		if ( shadowObject ) {
			var stfm = shadowObject.rectTransform ;

			RoundRect.UpdateShadowMatrix( rtfm, stfm ) ;

			stfm.pivot				= rtfm.pivot ;
			stfm.sizeDelta			= rtfm.sizeDelta ;
			stfm.anchoredPosition	= rtfm.anchoredPosition ;
			stfm.anchorMin			= rtfm.anchorMin ;
			stfm.anchorMax			= rtfm.anchorMax ;
			stfm.offsetMin			= rtfm.offsetMin ;
			stfm.offsetMax			= rtfm.offsetMax ;

			shadowObject.expand_size	= expand_size ;
			shadowObject.total_rect		= total_rect ;
			shadowObject.m_Material		= mat ;
			shadowObject.raycastTarget	= false ;
			shadowObject.UpdateGeometry() ;
		}

		Bounds bounds = new Bounds() ;

		// When fitting, sizeDelta shifts so the rect equals the child bounds plus the margin on
		// each side. For example, bounds 200x100, margin (10,10) and rect 150x100 give sizeDelta
		// += (70,20).
		if ( roundRect.fitToChildren == true && transform.UpdateBounds( ref bounds, true, false ) != 0 ) {
			rtfm.sizeDelta += ( (Vector2)bounds.size + roundRect.fitMargin * 2f ) - rtfm.rect.size ;
		} else {
			// Marking the material dirty every frame re-runs UpdateMat through UpdateMaterial.
			SetMaterialDirty() ;
		}
	}

	//	----------------------------------------

	public override Material materialForRendering {
		get {
			if ( !mat ) UpdateMat() ;
			return mat ;
		}
	}

	public override Texture mainTexture {
		get {
			if ( !mat ) UpdateMat() ;
			return mat.mainTexture ;
		}
	}

	protected override void UpdateMaterial() {
		UpdateMat() ;
		base.UpdateMaterial() ;
	}

	//	----------------------------------------

	protected override void OnRectTransformDimensionsChange() {
		// A size change reaches UpdateMat through the dirty material, and UpdateMat may rebuild
		// the geometry.
		SetMaterialDirty() ;
	}
}
}
