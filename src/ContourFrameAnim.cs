/*
 * Shows one frame of a contour drawable by index and takes over from a BnAnimReplaceTextures on
 * the same object: Update disables that component and applies its activeTextureIndex here instead.
 * Depending on drawable.deriv_info.UseSource, a frame is either a prerendered material from
 * DstFrames or a source texture from the replacer's textures, set on the renderer's material.
 * current_frame skips repeated indices. In play mode the material colour is tinted with
 * drawable.AverageColor when a non-default frame is shown.
 */
using UnityEngine;
using Beldero.Utils;
using Beldero.Anim;

[ExecuteInEditMode]
public class ContourFrameAnim : MonoBehaviour
{

    Renderer rndr;
    ContourDrawable drawable;
    BnAnimReplaceTextures tex_replacer;

    int current_frame = -1;

    Material default_mat = null;
    Texture default_tex = null;

    public void Init()
    {

        // Clearing the defaults makes the next ReplaceTexture recapture them from the renderer's
        // shared material.
        default_mat = null;
        default_tex = null;

        if (rndr == null)
        {
            rndr = GetComponent<Renderer>();
        }

        if (drawable == null)
        {
            drawable = GetComponent<ContourDrawable>();
        }

        if (tex_replacer == null)
        {
            tex_replacer = GetComponent<BnAnimReplaceTextures>();
        }

    }

    void Awake()
    {
        Init();
    }

    void Start()
    {
        Init();
    }

    void OnEnable()
    {
        Init();

        if (!Application.isPlaying)
        {
            return;
        }

        Messenger.AddListener<int, GameObject>("AE_ReplaceTexture", AE_ReplaceTexture);
    }

    void OnDestroy()
    {
        ReplaceTexture(-1);
    }

    void OnDisable()
    {
        Messenger.RemoveListener<int, GameObject>("AE_ReplaceTexture", AE_ReplaceTexture);
        ReplaceTexture(-1);
    }

    void Update()
    {

        if (tex_replacer == null)
        {
            return;
        }

        if (tex_replacer.enabled)
        {
            // Stops the replacer from also writing the material in its own Update.
            tex_replacer.enabled = false;
        }

        ReplaceTexture((int)tex_replacer.activeTextureIndex);

    }

    void ReplaceTexture(int index)
    {

        if (!enabled)
        {
            return;
        }

        if (index == current_frame)
        {
            return;
        }
        current_frame = index;

        // Writing the index back keeps it equal to current_frame, so an index set by the event is
        // not undone by the next Update read.
        if (tex_replacer != null) tex_replacer.activeTextureIndex = index;

        if (drawable == null || rndr == null)
        {
            return;
        }

        if (default_mat == null)
        {
            default_mat = rndr.sharedMaterial;
            if (default_mat != null)
            {
                default_tex = default_mat.mainTexture;
            }
        }
        else if (default_tex == null)
        {
            default_tex = default_mat.mainTexture;
        }

        bool found = false;

        if (!drawable.deriv_info.UseSource)
        {
            // case 1: load prerendered materials
            Material curr_frame_mat = drawable.deriv_info.DstFrames.SafeGet(index, default_mat);
            rndr.sharedMaterial = curr_frame_mat;

            // A frame counts as found only when the lookup returned something other than the
            // default material.
            found = (curr_frame_mat != default_mat);
        }
        else
        {
            // case 2: load source frame textures with user material
            Texture curr_frame_tex = tex_replacer.textures.SafeGet(index, null);
            if (curr_frame_tex == null)
            {
                curr_frame_tex = default_tex;
            }

            // At runtime this uses the per-renderer material instance so the shared asset is left
            // untouched; in the editor the shared material itself is edited.
            Material mat = Application.isPlaying ? rndr.material.MarkGC() : rndr.sharedMaterial;
            mat.mainTexture = curr_frame_tex;

            found = (curr_frame_tex != default_tex);
        }

        // for in-engine execution set also the average color
        if (Application.isPlaying)
        {
            Material mat = rndr.material.MarkGC();
            Color avg_col = Color.white;
            if (found)
            {
                avg_col = drawable.AverageColor;
            }
            if (mat.HasProperty("_Color"))
            {
                mat.color = avg_col.SetA(mat.color.a);
            }
        }

    }

    void AE_ReplaceTexture(int index, GameObject obj)
    {
        if (obj != this.gameObject)
        {
            return;
        }

        ReplaceTexture(index);
    }

}
