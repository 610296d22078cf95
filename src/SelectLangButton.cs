/*
 * Sets AppState.currentLang to this button's language when touched. DoBreakTouch returns true when
 * that language is already current.
 */
using UnityEngine;
using FullInspector;

[DisallowMultipleComponent]
public class SelectLangButton : ButtonWidget
{
    [InspectorHeader("Параметры Select Lang:")]
    [InspectorMargin(16)]

    [InspectorCategory("Action")] 
    public MageAppUILang lang;

    private AppState _appState;

    protected override void DoAwake()
    {
        _appState = GlobalSingletonBehaviour<AppState>.instance;
    }

    protected override bool DoBreakTouch()
    {
        return (lang == _appState.currentLang);
    }

    protected override void DoTouch()
    {
        _appState.currentLang = lang;
    }
}
