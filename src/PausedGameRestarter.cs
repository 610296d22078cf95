/*
 * Holds a scene index and a thirty-second paused restart time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SmartLocalization;
using UnityEngine.UI;

public class PausedGameRestarter : MonoBehaviour
{

    public int sceneToLoad;
    float RestartTimeWhenPaused = 30f;


}
