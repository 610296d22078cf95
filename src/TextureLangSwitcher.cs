/*
 * Swaps the main texture and the alpha texture of this object's material to match the UI language.
 * Textures load from Resources as path prefix plus language name, falling back to "uni" and then
 * to the default language string. With splitPlatform the prefix also carries the platform and app
 * store names from settings. When no texture is found at all, the material is left unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

[DisallowMultipleComponent]
public class TextureLangSwitcher : BaseLangSwitcher
{
    public bool splitPlatform;
    private Renderer _renderer;

    public string rootLocation = "UI/Textures";

    private String _suffixTextureUri = String.Empty;

    public string suffixTextureUri { get { return _suffixTextureUri; } set { _suffixTextureUri = value; } }

    protected override void DoInitAwake()
    {
        _renderer = GetComponent<Renderer>();
        if (splitPlatform)
        {
            // With platform string P and store string S, an object named "Logo" gets
            // "P/S/UI/Textures/Logo_".
            _suffixTextureUri = MgUnityHelper.platform.ConvertToString() + "/" +  PrjSettings.instance.activePlatformSettings.appStore.ConvertToString() + "/" + rootLocation + "/" + name + "_";
        }
        else
        {
            // splitPlatform is false in this branch, so both arms yield rootLocation + "/" + name
            // + "_".
            _suffixTextureUri = !splitPlatform ? rootLocation + "/" + name + "_" : rootLocation + "/" + name + "_";
        }        
    }

    protected override void OnChangeLangUI(MageAppUILang newLang)
    {
        // An empty rootLocation turns switching off entirely.
        if (string.IsNullOrEmpty(rootLocation)) { return; }

        String aLang = (newLang != MageAppUILang.none) ? Enum.GetName(newLang.GetType(), newLang) : "uni";
        String aUri = _suffixTextureUri + aLang;
        Texture2D aTexture = Resources.Load<Texture2D>(aUri);
        if (aTexture == null)
        {
            // Skips reloading "uni" when it was already the failed first attempt.
            if (aLang != "uni")
            {
                aLang = "uni";
                aUri = _suffixTextureUri + aLang;
                aTexture = Resources.Load<Texture2D>(aUri);
            }
            if (aTexture == null)
            {
                aLang = AppSettings.instance.ui.defaultLangStr;
                aUri = _suffixTextureUri + aLang;
                aTexture = Resources.Load<Texture2D>(aUri);
            }
        }
        // If every lookup failed, the current texture and alpha stay as they were.
        if (aTexture != null)
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
            }
            if (_renderer != null)
            {
                Material material = _renderer.material;
                material.mainTexture = (Texture)aTexture;

                String propName = String.Empty;
                // The first property name in AppConfig.propAlphaTextureInShader that the shader
                // declares is used.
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
                    // Uses the language that resolved the main texture, so a missing "_Alpha"
                    // asset sets that property to null.
                    aUri = _suffixTextureUri + aLang + "_Alpha";
                    aTexture = Resources.Load<Texture2D>(aUri);
                    material.SetTexture(propName, aTexture);
                }
            }
        }
    }    
}
