/*
 * Blurs a camera's rendered image and can blend in the previous frame's result. The frame is
 * downsampled with blur pass 0, the stored history is blended over it with an alpha of
 * `accumulation`, and then each iteration runs two further blur passes through temporary render
 * textures. The final image goes to the destination and, when history is kept, into `accumTexture`
 * for the next frame. Materials are created on first use, and OnDisable frees them together with
 * the history texture. The component also forwards the camera's pre-cull, pre-render and
 * post-render messages to optional delegates.
 */
using System ;
using UnityEngine ;

namespace UnityStandardAssets.ImageEffects {
[ExecuteInEditMode]
public class Glow2DCameraEffect : MonoBehaviour {
	public enum BlurType {
		StandardGauss	= 0,
		SgxGauss		= 1,
	} ;

	public BlurType blurType = BlurType.StandardGauss ;
	/// <summary>
	/// `accumulation` is the alpha for blending last frame's blur. At 0 the history texture is
	/// freed and nothing is blended.
	/// </summary>
	[Range(0.0f, 0.99f)]
	public float accumulation ;

	/// <summary>
	/// These delegates are invoked from the matching camera messages when they are non-null.
	/// </summary>
	public	Action onPreCull ;
	public	Action onPreRender ;
	public	Action onPostRender ;

	//	================================================================

	void OnPreCull( ) {
		if ( onPreCull != null ) onPreCull() ;
	}

	void OnPreRender( ) {
		if ( onPreRender != null ) onPreRender() ;
	}

	void OnPostRender( ) {
		if ( onPostRender != null ) onPostRender() ;
	}

	//	================================================================

	public	Shader			blurShader ;
	private	Material		blurMaterial ;
	/// <summary>
	/// `downsample` is a bit shift: 0 keeps full size, 1 halves it and 2 quarters it.
	/// </summary>
	[Range(0, 2)]
	public	int				downsample		= 1 ;
	[Range(0.0f, 10.0f)]
	public	float			blurSize		= 3.0f ;
	[Range(1, 4)]
	public	int				blurIterations	= 2 ;
	public	Shader			accumShader ;
	private	Material		accumMaterial ;
	private	RenderTexture	accumTexture ;

	public void OnRenderImage( RenderTexture source, RenderTexture destination ) {
		// If any check fails, the frame is copied through unchanged; the failed check has already
		// disabled the component.
		if ( !InitResources() ) {
			Graphics.Blit( source, destination ) ;
			return ;
		}

		// StandardGauss uses passes 1 and 2, while SgxGauss uses passes 3 and 4.
		int blur_pass		= ( blurType == BlurType.StandardGauss ) ? 0 : 2 ;

		// For example, a 1920x1080 source with downsample 1 gives 960x540, and a blur size of 3
		// becomes 1.5.
		int w				= source.width	>> downsample ;
		int h				= source.height	>> downsample ;
		float blur_size		= blurSize / (1 << downsample) ;

		blurMaterial.SetVector("_Parameter", new Vector4(blur_size, -blur_size, 0.0f, 0.0f)) ;
		source.filterMode	= FilterMode.Bilinear ;

		RenderTexture tmp	= RenderTexture.GetTemporary(w, h, 0, source.format) ;
		tmp.filterMode		= FilterMode.Bilinear ;
		Graphics.Blit(source, tmp, blurMaterial, 0) ;

		if (accumulation > 0f) {
			// The depth-0 overload copies `tmp` in only when the texture is new or resized, so the
			// first frame's history equals the current frame.
			InitTexture(ref accumTexture, tmp, 0) ;
			accumTexture.filterMode = FilterMode.Bilinear ;
			accumMaterial.color = new Color(1f, 1f, 1f, accumulation) ;
			Graphics.Blit(accumTexture, tmp, accumMaterial, 0) ;
		} else {
			FreeTexture(ref accumTexture) ;
		}

		for (int i = 0; i < blurIterations; i++) {
			blurMaterial.SetVector("_Parameter", new Vector4(blur_size, -blur_size, 0.0f, 0.0f)) ;
			// `_Parameter` is set before the increment, so with blurIterations 2 and a base of 1.5
			// the iterations use 1.5 and then 2.5.
			blur_size += 1.0f ;

			RenderTexture tmp2 = RenderTexture.GetTemporary(w, h, 0, source.format) ;
			tmp2.filterMode = FilterMode.Bilinear ;
			Graphics.Blit(tmp, tmp2, blurMaterial, 1 + blur_pass) ;
			// Each pass writes to a new temporary texture and releases the previous one, so only
			// `tmp` stays held.
			RenderTexture.ReleaseTemporary(tmp) ;
			tmp = tmp2 ;

			tmp2 = RenderTexture.GetTemporary(w, h, 0, source.format) ;
			tmp2.filterMode = FilterMode.Bilinear ;
			Graphics.Blit(tmp, tmp2, blurMaterial, 2 + blur_pass) ;
			RenderTexture.ReleaseTemporary(tmp) ;
			tmp = tmp2 ;

		}

		// The finished blur is stored for next frame's blend; this only happens while accumulation
		// is above 0.
		if ( accumTexture ) Graphics.Blit( tmp, accumTexture ) ;
		Graphics.Blit( tmp, destination ) ;

		RenderTexture.ReleaseTemporary(tmp) ;
	}

	private bool InitResources() {
		// The checks run in order and stop at the first failure.
		if ( !CheckSupport( SystemInfo.supportsImageEffects, "Image effects are not supported")) return false ;
		if ( !CheckSupport( blurShader,  "Blur shader"		)) return false ;
		if ( !CheckSupport( accumShader, "Accumulation shader")) return false ;

		InitMaterial( ref blurMaterial, blurShader ) ;
		InitMaterial( ref accumMaterial, accumShader ) ;
		return true ;
	}

	private void FreeResources() {
		FreeMaterial( ref blurMaterial ) ;
		FreeMaterial( ref accumMaterial ) ;
		FreeTexture( ref accumTexture ) ;
	}

	void OnDisable() {
		FreeResources() ;
	}

	private bool CheckSupport( Shader shader, string shader_name ) {
		if ( !shader     ) return CheckSupport( false, "Missing " + shader_name + " in " + ToString() ) ;
		if (  shader.isSupported == false ) return CheckSupport( false, "The shader " + shader + " in " + ToString() + " is not supported on this platform!" ) ;

		return true ;
	}

	/// <summary>
	/// A failed condition logs the message and disables this component.
	/// </summary>
	private bool CheckSupport( bool condition, string message ) {
		if ( condition == false ) {
			Debug.Log( message ) ;
			enabled = false ;
		}
		return condition ;
	}

	private bool InitMaterial( ref Material material, Shader shader ) {
		// Returns false when the existing material already uses this shader; otherwise it replaces
		// the material.
		if ( material && material.shader == shader ) return false ;

		FreeMaterial( ref material ) ;

		material			= new Material( shader ) ;
		material.hideFlags	= HideFlags.DontSave ;
		return true ;
	}

	private void FreeMaterial( ref Material material ) {
		if ( material ) DestroyImmediate( material ) ;
		material = null ;
	}

	private bool InitTexture( ref RenderTexture rt, RenderTexture source ) {
		return InitTexture( ref rt, source.width, source.height, source.depth, source.format ) ;
	}

	private bool InitTexture( ref RenderTexture rt, RenderTexture source, int depth ) {
		return InitTexture( ref rt, source.width, source.height, depth, source.format ) ;
	}

	private bool InitTexture( ref RenderTexture rt, RenderTexture source, int depth, RenderTextureFormat format ) {
		bool r = InitTexture( ref rt, source.width, source.height, depth, format ) ;

		// The source is copied in only when a new texture was just created.
		if ( r ) Graphics.Blit( source, rt ) ;

		return r ;
	}

	private bool InitTexture( ref RenderTexture rt, int width, int height, int depth = 0 ) {
		// The existing texture is kept when width, height and depth already match.
		if ( rt && rt.width == width && rt.height == height && rt.depth == depth ) return false ;
		FreeTexture( ref rt ) ;

		rt = new RenderTexture( width, height, depth ) ;
		rt.hideFlags = HideFlags.HideAndDontSave ;

		return true ;
	}

	private bool InitTexture( ref RenderTexture rt, int width, int height, int depth, RenderTextureFormat format ) {
		if ( rt && rt.width == width && rt.height == height && rt.depth == depth && rt.format == format ) return false ;
		FreeTexture( ref rt ) ;

		rt = new RenderTexture(width, height, depth, format) ;
		rt.hideFlags = HideFlags.HideAndDontSave ;

		return true ;
	}

	private void FreeTexture( ref RenderTexture rt ) {
		// DestroyImmediate is used for both materials and textures, whether or not the game is
		// playing.
		if ( rt ) DestroyImmediate( rt ) ;
		rt = null ;
	}
}
}
