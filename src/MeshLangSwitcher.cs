/*
 * Loads a mesh and a texture pair that match the UI language from Resources, using paths built
 * from this object's own name. Each asset falls back first to the "uni" asset and then to the
 * app's default language string. Paths are fixed once in DoInitAwake and get the language name
 * plus a suffix on each change. The mesh step runs first and may rewrite aLang, so the texture
 * lookup starts from whatever language the mesh resolved to. After the main texture is set, the
 * first alpha property the shader supports gets the matching "_Alpha" texture.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

[DisallowMultipleComponent]
public class MeshLangSwitcher : BaseLangSwitcher
{
    private Renderer _renderer;

    public string rootTextureLocation = "UI/Textures";
    public string rootMeshLocation = "UI/Meshes";

    private String _suffixTextureUri = String.Empty;
    private String _suffixMeshUri = String.Empty;

    public string suffixTextureUri { get { return _suffixTextureUri; } set { _suffixTextureUri = value; } }
    public string suffixMeshUri { get { return _suffixMeshUri; } set { _suffixMeshUri = value; } }

    protected override void DoInitAwake()
    {
        _renderer = GetComponent<Renderer>();

        // For an object named "Logo" with the default roots, this gives "UI/Textures/Logo_", so
        // the none language loads "UI/Textures/Logo_uni".
        _suffixTextureUri = rootTextureLocation + "/" + name + "_";
        _suffixMeshUri = rootMeshLocation + "/" + name + "_";
    }

    protected override void OnChangeLangUI(MageAppUILang newLang)
    {
        string str = String.Empty;

        // The none language maps to "uni", and any other value uses its enum member name exactly
        // as declared.
        String aLang = (newLang != MageAppUILang.none) ? Enum.GetName(newLang.GetType(), newLang) : "uni";

        if (!string.IsNullOrEmpty(rootMeshLocation))
        {
            str = _suffixMeshUri + aLang + "_mesh";
            Mesh mesh = Resources.Load<Mesh>(str);
            if (mesh == null)
            {
                aLang = "uni";
                str = _suffixMeshUri + aLang + "_mesh";
                mesh = Resources.Load<Mesh>(str);
                if (mesh == null)
                {
                    // If even the default-language mesh is missing, no MeshFilter is touched and
                    // the previous mesh stays.
                    aLang = AppSettings.instance.ui.defaultLangStr;
                    str = _suffixMeshUri + aLang + "_mesh";
                    mesh = Resources.Load<Mesh>(str);
                }
            }
            if (mesh != null)
            {
                MeshFilter meshFilter = GetComponent<MeshFilter>();
                if (meshFilter == null)
                {
                    // A MeshFilter is added only when the object has none, so a later change
                    // reuses it.
                    meshFilter = gameObject.AddComponent<MeshFilter>();
                }
                meshFilter.sharedMesh = mesh;
            }
        }

        if (!string.IsNullOrEmpty(rootTextureLocation))
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
            }
            if (_renderer != null)
            {
                // Renderer.material gives this renderer its own material instance, so these
                // texture changes do not reach other objects that share the material asset.
                Material material = _renderer.material;
                str = _suffixTextureUri + aLang;
                Texture2D aTexture = Resources.Load<Texture2D>(str);
                if (aTexture == null)
                {
                    // "uni" is not loaded a second time when it was already the failed first
                    // attempt.
                    if (aLang != "uni")
                    {
                        aLang = "uni";
                        str = _suffixTextureUri + aLang;
                        aTexture = Resources.Load<Texture2D>(str);
                    }
                    if (aTexture == null)
                    {
                        aLang = AppSettings.instance.ui.defaultLangStr;
                        str = _suffixTextureUri + aLang;
                        aTexture = Resources.Load<Texture2D>(str);
                    }
                }
                // If all three loads failed, aTexture is null and the material is left without a
                // main texture.
                material.mainTexture = (Texture)aTexture;

                string propName = String.Empty;
                // The order of AppConfig.propAlphaTextureInShader sets the priority, and the first
                // property the shader declares wins.
                for (int i = 0; i < AppConfig.propAlphaTextureInShader.Length; i++)
                {
                    if (material.HasProperty(AppConfig.propAlphaTextureInShader[i]))
                    {
                        propName = AppConfig.propAlphaTextureInShader[i]; break;
                    }
                }
                Assert.IsFalse(string.IsNullOrEmpty(propName));

                if (!string.IsNullOrEmpty(propName))
                {
                    // The alpha lookup uses the aLang that resolved the main texture, so colour
                    // and alpha come from the same language. A missing "_Alpha" asset sets the
                    // property to null.
                    str = _suffixTextureUri + aLang + "_Alpha";
                    aTexture = Resources.Load<Texture2D>(str);
                    material.SetTexture(propName, aTexture);
                }
            }
        }
    }
}
