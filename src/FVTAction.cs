/*
 * Serializable actions: none, create or close a UI view, or open an app.
 */
using System;

[Serializable]
public enum FVTAction
{
    None,
    CreateUIView,
    CloseUIView,
    OpenApp,
}
