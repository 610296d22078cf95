/*
 * Shows the one GameObject assigned to the chosen language in an inspector dictionary and hides
 * all the others. A language with no entry resolves to none in uniMode and to the app's default
 * language otherwise. If the resolved key is still absent, the none entry is shown instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

public class ObjectLangSwitcher : BaseLangSwitcherFI
{
    [InspectorHeader("Параметры Lang Switcher:")]
    [InspectorMargin(16)]
    public ObjectLangSwitcherSettings settings;

    /// <summary>
    /// Holds the last resolved language, so a repeated change to the same language can return
    /// early.
    /// </summary>
    private MageAppUILang _curentLang;
    
    [Serializable]
    public class ObjectLangSwitcherSettings {
        [InspectorComment("словарь локализации объектов")]
        [InspectorMargin(18)]        
        public Dictionary<MageAppUILang, GameObject> langObjects;
        [InspectorTooltip("Использовать режим uni выбора объекта (язык none в langObject) для языков с неполной локализацией")]
        public bool uniMode = false;
    }

    protected override void OnChangeLangUI(MageAppUILang newLang)
    {
        if (settings.langObjects == null)
        {
            return;
        }

        // An already applied language is skipped, but none is always processed again.
        if (_curentLang == newLang && newLang != MageAppUILang.none)
        {
            return;
        }

        if (settings.uniMode)
        {
            _curentLang = !settings.langObjects.ContainsKey(newLang) ? MageAppUILang.none : newLang;
        }
        else
        {
            _curentLang = !settings.langObjects.ContainsKey(newLang) ? AppSettings.instance.ui.defaultLang : newLang;
        }

        // All entries are hidden first, so at most one object stays active afterwards.
        foreach (var lang in settings.langObjects.Keys)
        {
            if (settings.langObjects[lang] != null)
            {
                settings.langObjects[lang].SetActive(false);
            }
        }

        if (settings.langObjects.ContainsKey(_curentLang))
        {
            if (settings.langObjects[_curentLang] != null)
            {
                settings.langObjects[_curentLang].SetActive(true);
            }          
        }
        else if (settings.langObjects.ContainsKey(MageAppUILang.none)&& settings.langObjects[MageAppUILang.none] != null)
        {
            settings.langObjects[MageAppUILang.none].SetActive(true);
        }
    }
}
