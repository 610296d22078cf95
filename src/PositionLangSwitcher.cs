/*
 * Moves this object's localPosition to the per-language value from the inspector dictionary.
 * Languages without their own entry use the none entry, or the default language's entry when none
 * is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

[DisallowMultipleComponent]
public class PositionLangSwitcher : BaseLangSwitcherFI
{
    public PositionLangSwitcherSettings localPositions;

    [Serializable]
    public class PositionLangSwitcherSettings {
        [InspectorComment(CommentType.None,"localPosition для активного языка. None - как значение поумолчанию.")]
        public Dictionary<MageAppUILang, Vector3> positions;        
    }

    /// <summary>
    /// Set once in DoInitAwake and passed as the fallback to SafeGet on every change.
    /// </summary>
    private Vector3 _defLocalPosition = Vector3.zero;

    protected override void OnChangeLangUI(MageAppUILang newLang)
    {
        this.transform.localPosition = localPositions.positions.SafeGet(newLang, _defLocalPosition);
    }

    protected override void DoInitAwake()
    {
        if (localPositions.positions.ContainsKey(MageAppUILang.none))
        {
            _defLocalPosition = localPositions.positions[MageAppUILang.none];
        }
        else
        {
            // Without a none key, the dictionary must contain the default language key, or this
            // indexer throws KeyNotFoundException.
            _defLocalPosition = localPositions.positions[GlobalSingletonBehaviour<AppState>.instance.defaultLang];
        }
        // The current language is applied right away, so the object is placed before any language
        // change arrives.
        this.transform.localPosition = localPositions.positions.SafeGet(GlobalSingletonBehaviour<AppState>.instance.currentLang, _defLocalPosition);
    }
}
