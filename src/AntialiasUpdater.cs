/*
 * Unity component that holds a ContourDrawable reference and a Renderer field.
 */
using UnityEngine;

public class AntialiasUpdater : MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes it and shows it in the Inspector.
    /// </summary>
    public ContourDrawable drawable;
    private Renderer drawable_renderer;
}
