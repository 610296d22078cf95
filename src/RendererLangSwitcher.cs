/*
 * Turns Renderer components on other GameObjects on and off by language. One dictionary lists
 * renderers shown only while their key language is active. The other lists renderers shown for
 * every language except their key. DoInitAwake resolves the Renderers once into private caches,
 * skipping null objects and objects without a Renderer. OnChangeLangUI then only flips enabled
 * flags on those cached renderers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

public class RendererLangSwitcher : BaseLangSwitcherFI
{
    [InspectorHeader("Параметры Lang Switcher:")]
    [InspectorMargin(16)]
    public RendererLangSwitcherSettings settings;

    [Serializable]
    public class RendererLangSwitcherSettings {
        [InspectorComment(CommentType.None,"Словарь объектов из которого рендерится объект для активного языка")]
        public Dictionary<MageAppUILang, GameObject> activateRendererCurrLang;

        [InspectorComment(CommentType.None,"Словарь объектов из которого рендерятся объекты для неактивных языков")]
        public Dictionary<MageAppUILang, GameObject> deactivateRendererCurrLang;
    }

    /// <summary>
    /// These caches are filled only by DoInitAwake, so a language change before it runs finds them
    /// empty and does nothing.
    /// </summary>
    [NonSerialized]
    Dictionary<MageAppUILang, Renderer> _activateRenderers = new Dictionary<MageAppUILang, Renderer>();    
    [NonSerialized]
    Dictionary<MageAppUILang, Renderer> _deactivateRenderers = new Dictionary<MageAppUILang, Renderer>();

    protected override void OnChangeLangUI(MageAppUILang newLang)
    {        
        foreach (var pair in _activateRenderers)
        {
            // With keys A and B and newLang A, A's renderer is enabled and B's is disabled. In the
            // deactivate set below, the same case disables A and enables B.
            pair.Value.enabled = (pair.Key == newLang);
        }

        foreach (var pair in _deactivateRenderers)
        {            
            pair.Value.enabled = (pair.Key != newLang);
        }
    }
    
    protected override void DoInitAwake()
    {
        if (settings.activateRendererCurrLang != null) {
            foreach (var pair in settings.activateRendererCurrLang) {
                if (pair.Value != null) {
                    var renderer = pair.Value.GetComponent<Renderer>();
                    if (renderer != null) {
                        // The keys come from a dictionary, so each language is added at most once
                        // here.
                        _activateRenderers.Add(pair.Key, renderer);
                    }
                }                
            }
        }

        if (settings.deactivateRendererCurrLang != null)
        {
            foreach (var pair in settings.deactivateRendererCurrLang)
            {
                if (pair.Value != null) {
                    var renderer = pair.Value.GetComponent<Renderer>();
                    if (renderer != null)
                    {
                        _deactivateRenderers.Add(pair.Key, renderer);
                    }
                }
            }
        }
    }
}
