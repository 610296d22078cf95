/*
 * Keeps listed objects inactive and game time frozen until Unity's splash screen has finished,
 * then restores them and stops updating.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class WaitForSplashScreen : MonoBehaviour
{
  public bool alwaysEnable;
  public GameObject[] objects;
  bool[] states;

  /// <summary>Отключение всех элементов</summary>
  void Awake()
  {
    states = new bool[objects.Length];
    Time.timeScale = 0;
    for(int i = 0; i < objects.Length; i++)
    {
      GameObject go = objects[i];
      if(go)
      {
        // Prior states are kept so Update restores them, unless alwaysEnable turns every listed
        // object on. Null entries are skipped.
        states[i] = go.activeSelf;
        go.SetActive(false);
      }
    }
  }

  /// <summary>Включение все выключенных до ожидания</summary>
  void Update()
  {
    if(!SplashScreen.isFinished)
      return;
    Time.timeScale = 1;
    for(int i = 0; i < objects.Length; i++)
    {
      GameObject go = objects[i];
      if(go)
        go.SetActive(alwaysEnable || states[i]);
    }
    enabled = false;
  }
}
