/*
 * Temporarily turns an object into its own 2D shadow on a Shadow2DPlane. CalcShadowPosScale saves
 * the local position and scale, then computes a flattened pose, either projected away from the
 * manager's LightObject or shifted by ShadowShifting. It also writes a fade value into the
 * renderer and every descendant. ToShadow applies that pose and FromShadow restores the saved one,
 * so each ToShadow needs a matching FromShadow. The computed pose is reused until FromShadow(true)
 * or ShadowPossible clears shadow_calculated, and the caster joins its plane in Start and leaves
 * it in OnDestroy or SetShadowPlane.
 */
using Beldero.Utils;

using UnityEngine;

public class Shadow2DCaster : MonoBehaviour 
{
    public Shadow2DPlane ShadowPlane ;
    public float DistanceToPlane ;

    Vector3 save_pos, save_scale;
    Vector3 shadow_pos, shadow_scale;
    bool shadow_calculated;

    static MaterialPropertyBlock mpb;

	public void SetShadowPlane(Shadow2DPlane shadow_plane)
    {
        if (ShadowPlane != null) ShadowPlane.RemoveCaster(this);
        ShadowPlane = shadow_plane;
        if (ShadowPlane != null) ShadowPlane.AddCaster(this);
    }

    /// <summary>
    /// Requires z strictly between z_min and z_max and CanCast; a negative vertex_count skips the
    /// bounds pass. Otherwise a fresh pose is computed and handed with matrix to
    /// ObjectUtils.UpdateBounds, and the result is true only if vertex_count ends above zero. The
    /// restore keeps the cache, so the plane's next ToShadow reuses this pose.
    /// </summary>
    public bool ShadowPossible(float z_min, float z_max, float z0, float alpha, 
        Shadow2DManager shadow_manager, ref Bounds bounds, ref int vertex_count, Matrix4x4 matrix)
    {
        float z = transform.position.z;
        bool result = z > z_min && z < z_max && CanCast;

        if (result && vertex_count >= 0)
        {
            shadow_calculated = false;
            ToShadow(z0, alpha, shadow_manager);
            ObjectUtils.UpdateBounds(transform, matrix, ref bounds, ref vertex_count, true, true);
            FromShadow();
            result = (vertex_count > 0);
        }

        return result;
    }

    public bool CanCast
    {
        get
        {
            return DistanceToPlane > 0 && enabled && gameObject.activeInHierarchy;
        }
    }

    public void CalcShadowPosScale(float z0, float alpha, Shadow2DManager shadow_manager)
    {
        save_pos = transform.localPosition;
        save_scale = transform.localScale;

        Vector3 pos = transform.position;
        Vector3 sca = save_scale;
        
        // Fade rises toward 1 with distance: DistanceToPlane 1, ShadowFading 1 and alpha 1 give 1
        // - 0.5 = 0.5, while distance 0 gives 1 - alpha.
        float shadow_fade = 1f - Mathf.Pow(2, -DistanceToPlane * shadow_manager.ShadowFading) * alpha;
        shadow_fade = Mathf.Clamp01(shadow_fade);

        // for 'LightObject'
        Vector3 light_pos = Vector3.zero;
        float scale = 1;
        if (shadow_manager.LightObject != null)
        {
            light_pos = shadow_manager.LightObject.position;
            float z_caster_light = -light_pos.z - z0;
            float z_caster_plane = z_caster_light - DistanceToPlane;
            // A caster 10 units from the light and 2 from the plane gets 10 / 8 = 1.25, so its x,
            // y offset from the light and its x, y scale grow by 1.25. When z_caster_plane is zero
            // or less, the fade becomes -1 and no projection or scaling is applied.
            scale = z_caster_light / z_caster_plane;
            if (z_caster_plane <= 0) shadow_fade = -1;
        }

        if (shadow_manager.LightObject != null)
        {
            if (shadow_fade >= 0)
            {
                pos.x = light_pos.x + (pos.x - light_pos.x) * scale;
                pos.y = light_pos.y + (pos.y - light_pos.y) * scale;
            }
        }
        else
        {
            // Without a light the shift grows linearly: ShadowShifting (0.1, -0.2) with
            // DistanceToPlane 2 moves the shadow by (0.2, -0.4).
            pos.x += (shadow_manager.ShadowShifting.x * DistanceToPlane);
            pos.y += (shadow_manager.ShadowShifting.y * DistanceToPlane);
        }
        
        pos.z = z0 + shadow_manager.ShadowSpaceDepth * 0.5f;
        shadow_pos = pos;

        if (shadow_manager.LightObject != null && shadow_fade >= 0)
        {
            sca.x *= scale;
            sca.y *= scale;
        }
        sca.z = 0;
        shadow_scale = sca;

        AssignFade(transform, shadow_fade);
        shadow_calculated = true;
    }
    public void ToShadow(float z0, float alpha, Shadow2DManager shadow_manager)
    {
        if (!shadow_calculated) CalcShadowPosScale(z0, alpha, shadow_manager);

        transform.position = shadow_pos;
        transform.localScale = shadow_scale;
    }
    public void FromShadow(bool reset = false)
    {
        transform.localPosition = save_pos;
        transform.localScale = save_scale;
        if (reset) shadow_calculated = false;
    }

    public void AssignFade(Transform tfm, float shadow_fade)
    {
        // One property block is shared by all casters; reading the renderer's block first keeps
        // its other properties.
        if (mpb == null) mpb = new MaterialPropertyBlock(); 

        Renderer rnd = tfm.GetComponent<Renderer>();
        if (rnd)
        {
            rnd.GetPropertyBlock(mpb);
            mpb.SetFloat("_Shadow2D_Fade", shadow_fade);
            rnd.SetPropertyBlock(mpb);
        }

        foreach (Transform subtfm in tfm) AssignFade(subtfm, shadow_fade);
    }

    void Start()
    {
        if (ShadowPlane != null) ShadowPlane.AddCaster(this);
    }
    void OnDestroy() 
    {
        if (ShadowPlane != null) ShadowPlane.RemoveCaster(this);
    }
}
