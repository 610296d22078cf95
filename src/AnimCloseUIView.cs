/*
 * A close control that first plays a named scene object's animation and only then runs the
 * inherited close behaviour. On touch it looks up the object named playGameName and ignores the
 * touch while that object's clip is still running. Otherwise it plays the bubbles and settings
 * animations at negative speeds and marks the tap so DoBreakTouch reports true. It then starts the
 * clip after delay and calls the base DoTouch once the clip's length has also passed.
 */
using UnityEngine;
using Beldero.Utils;
using FullInspector;

public class AnimCloseUIView : CloseUIView
{
    [InspectorCategory("Animation")]
    public GameObject         goWithScenario;
    [InspectorCategory("Animation")]
    public float              delay;
    [InspectorCategory("Animation")]
    public string             playGameName;
    [InspectorCategory("Animation")]
    public AnimationClip      inSceneObjAnim;
    [InspectorCategory("Animation")]
    public float              animSpeed;
    private AnimBasic         _scnBasic;
    GameObject                _inScn;
    private bool              _isTap;

    private GameObject _bubbles;
    private GameObject _settingsUIView;

    protected override void DoTouch()
    {
        _inScn = GameObject.Find(playGameName);
        _scnBasic = AnimBasic.Create(_inScn, inSceneObjAnim.name);

        // A second touch during the clip returns here, so the sequence cannot restart until the
        // clip has finished.
        if (_scnBasic.isPlaying)
        {
            return;
        }

        _bubbles = GameObject.Find("settings_form").FindChild("Bubbles");
        _settingsUIView = GameObject.Find("SettingsUIView(Clone)");

        Anim.PlayWithSound(_bubbles, "InBubbles", -1, false, WrapMode.Default);
        Anim.PlayWithSound(_settingsUIView, SetPosIphoneX.Instance ? "InSettings_iphoneX" : "InSettings_new", -1.5f, false, WrapMode.Default);

        _isTap = true;

        StartCoroutine(MgCoroutineHelper.WaitThenCallback(delay, () =>
        {
            if (!string.IsNullOrEmpty(playGameName))
                this._scnBasic = Anim.PlayWithSound(this._inScn, inSceneObjAnim.name, animSpeed);
        }));

        // The base close runs at delay plus the clip length, so a delay of 0.5 and a 2 s clip give
        // 2.5 s.
        StartCoroutine(MgCoroutineHelper.WaitThenCallback(inSceneObjAnim.length + delay, () =>
        {
            DoTouch2();
        }));
    }

    /// <summary>
    /// Reports true from the first accepted touch onward, because _isTap is private and this class
    /// never sets it back to false.
    /// </summary>
    protected override bool DoBreakTouch()
    {
        return _isTap;
    }

    protected override void Awake()
    {
        base.Awake();
        // DoTouch looks the object up again on every touch, so this only prepares the handle
        // early.
        if(!string.IsNullOrEmpty(playGameName))
        {
            _inScn = GameObject.Find(playGameName);
            _scnBasic = AnimBasic.Create(_inScn, inSceneObjAnim.name);			
        }
    }

    /// <summary>
    /// Reaches the inherited DoTouch, which this class's override otherwise replaces, so the
    /// delayed callback can finish the close.
    /// </summary>
    private void DoTouch2()
    {
        base.DoTouch();	
    }
}
