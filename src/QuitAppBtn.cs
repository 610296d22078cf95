/*
 * Quits the application when the button is touched.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class QuitAppBtn : ButtonWidget
{
    protected override void DoTouch()
    {
        Application.Quit();
    }
}
