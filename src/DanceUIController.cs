/*
 * Each frame Update polls the emulated mouse, GetClickObj2D raycasts that point through the
 * UICamera into 2D colliders, and DetectObject dispatches on the hit object's DanceButton type.
 * Start must run first: it fetches the shared background AudioSource into _audioFon and records
 * its starting clip, which Home puts back. _melody holds the current melody index, and each radio
 * press advances it.
 */
using System.Collections;
using Beldero.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

// The dance screen's buttons: a tap on a dance button starts that dance on the beat, the radio switches
// the melody (fade out, next melody, fade in) and home leaves through the rate view or back to the gallery.
public class DanceUIController : MonoBehaviourSingleton<DanceUIController>
{
    public GameObject[] buttons;
    public GameObject radio;
    public GameObject home;
    public Caltavel_Buttons_Anim buttonsAnim;
    public float fadeTime = 0.5f;

    private AudioSource _audioFon;
    private AudioClip _mainSound;
    private int _melody;

    public void Home()
    {
        if (AnalyticTimeHolderDancing.Instance)
            AnalyticTimeHolderDancing.Instance.DetectGamePoint("stoppoint");
        Fading.instance.BeginFade(1);

        StartCoroutine(MgCoroutineHelper.WaitThenCallback(1f, () =>
        {
            Resources.UnloadUnusedAssets();
            SceneManager.LoadScene(2);

            // The background source gets back the clip recorded in Start once the scene load is
            // requested.
            _audioFon.Stop();
            _audioFon.clip = _mainSound;
            _audioFon.Play();
            Caltavel_StartScrn.Instance.InitSound();
        }));
    }

    private void SwitchMelody()
    {
        DanceHandHelper.Instance.userTouchRadio = true;
        // Buttons are found only through their colliders, so turning this one off keeps further
        // radio taps from starting overlapping fades.
        radio.GetComponent<BoxCollider2D>().enabled = false;
        StartCoroutine(FadeToNextMelody(buttonsAnim._persInfo));
    }

    private IEnumerator FadeToNextMelody(Caltavel_Info info)
    {
        yield return StartCoroutine(AudioFadeOut.FadeOut(_audioFon, fadeTime));
        // Wraps to the first melody after the last: with three melodies, index 2 becomes 0.
        // _soundInfo must hold at least one entry, since a zero length makes the modulo throw.
        _melody = (_melody + 1) % info._soundInfo.Length;
        info.PlaySound(_melody);
        if (buttonsAnim._lastIndex >= 0)
            info.PlayAnim(buttonsAnim._lastIndex); // the dance going on starts again on the new melody's beat
        yield return StartCoroutine(AudioFadeOut.FadeIn(_audioFon, fadeTime));
    }

    private void DetectObject(GameObject sender)
    {
        var btn = sender.GetComponent<DanceButton>();
        if (btn == null)
            return;

        switch (btn.btnType)
        {
            case DanceButtonType.radio:
                SwitchMelody();
                break;
            case DanceButtonType.home:
                // Disabled first so that a second tap cannot open the rate view or start the leave
                // sequence twice.
                home.GetComponent<BoxCollider2D>().enabled = false;
                if (GameController.Instance.CheckShowRate())
                    GameController.Instance.ShowRate();
                else
                    Home();
                break;
            default:
                if (btn.btnType >= DanceButtonType.B_1A)
                {
                    // Every eight enum values map onto the same eight dance slots: a type 10 past
                    // B_1A gives index 2, and so does one 2 past.
                    int index = (btn.btnType - DanceButtonType.B_1A) % 8;
                    buttonsAnim.ClickButton(index, sender.name);
                }
                break;
        }
    }

    private Transform GetClickObj2D()
    {
        Camera cam = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        Vector2 mousePos2D = cam.ScreenToWorldPoint(InputMT.mousePosition);

        // A zero-length ray returns the collider that contains the point, if there is one.
        RaycastHit2D hit = Physics2D.Raycast(mousePos2D, Vector2.zero);
        return hit.collider != null ? hit.transform : null;
    }

    private void Start()
    {
        if (!MonoBehaviourSingleton<DanceUIController>.Instance)
            MonoBehaviourSingleton<DanceUIController>.Instance = this;

        _audioFon = GameObject.Find("_fvtAuto_audioFon").GetComponent<AudioSource>();
        _mainSound = _audioFon.clip;
    }

    private void Update()
    {
        if (MonoBehaviourSingleton<MouseEmulator>.Instance.GetButtonDown(0))
        {
            Transform clickObj = GetClickObj2D();
            if (clickObj)
                DetectObject(clickObj.gameObject);
        }
    }
}
